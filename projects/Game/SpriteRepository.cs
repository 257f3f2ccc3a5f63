using UnityEngine;

/// <summary>
/// Sprites of the game's Resources by path.
/// </summary>
public static class SpriteRepository
{
	/// <summary>
	/// The sprite at this Resources path, null when there is none.
	/// </summary>
	public static Sprite GetSprite(string path)
	{
		return Resources.Load<Sprite>(path);
	}
}

/*
 * Holds event names as constants. Listeners match a GameEvent by comparing its EventName to a
 * string with ==, so the value has to agree exactly, including case, and the constant's identifier
 * does not matter. Some events handled in this code, such as "PollAdServer", "RefreshShop" and
 * "AssetReady", are written as literals and have no constant here.
 */
namespace CalteTro.EventSystem {
	/// <summary>
	/// Names of the events the scripts raise and handle; each is the string of its own name.
	/// </summary>
	public static class GameEvents {
		public const string AboutDialogue = "AboutDialogue";
		public const string AddBall = "AddBall";
		public const string AddScore = "AddScore";
		public const string AudioDialogue = "AudioDialogue";
		public const string BallStopped = "BallStopped";
		public const string CloseDialogue = "CloseDialogue";
		public const string DeflectBall = "DeflectBall";
		public const string Goal = "Goal";
		public const string HelpDialogue = "HelpDialogue";
		public const string Missed = "Missed";
		public const string NotificationsDialogue = "NotificationsDialogue";
		public const string PitchEnter = "PitchEnter";
		public const string PitchExit = "PitchExit";
		public const string PlayAgain = "PlayAgain";
		public const string RemoveBall = "RemoveBall";
		public const string SessionSetupBegin = "SessionSetupBegin";
		public const string SetBall = "SetBall";
		public const string ShotEnd = "ShotEnd";
		public const string SubstractCoins = "SubstractCoins";
		public const string TakeShot = "TakeShot";
		public const string TutorialsDialogue = "TutorialsDialogue";
	}
}

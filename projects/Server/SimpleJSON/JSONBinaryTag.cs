using System;

namespace SimpleJSON
{
    /// <summary>
    /// Wire protocol type.
    /// </summary>
	public enum JSONBinaryTag
	{
		/// <summary>
		/// These values are tags in the binary format, so they must not be renumbered.
		/// </summary>
		Array = 1,
		Class = 2,
		Value = 3,
		IntValue = 4,
		DoubleValue = 5,
		BoolValue = 6,
		FloatValue = 7,
	}
}

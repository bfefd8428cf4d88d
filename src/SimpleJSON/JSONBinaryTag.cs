/*
 * Fixes the numbers 1 to 7 for seven JSON node kinds.
 */
using System;
using System.IO.Compression;

namespace SimpleJSON
{
	public enum JSONBinaryTag
	{
		Array = 1,
		Class = 2,
		Value = 3,
		IntValue = 4,
		DoubleValue = 5,
		BoolValue = 6,
		FloatValue = 7,
	}
}

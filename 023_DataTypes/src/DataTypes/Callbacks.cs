/*
 * Declares two delegate types, one passing log text and one passing an error code with its text.
 */
using System;

namespace RestApi20.DataTypes
{
	[Serializable]
    public delegate void LogCallback(string Text);
	[Serializable]
	public delegate void ErrorCallback(int ErrCode, string ErrText);
}

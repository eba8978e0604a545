using System;

namespace LorroTro.App.Data.Schema
{
	/// <summary>
	/// Theme styles; flags so a platform's capabilities combine them. Light is zero, so every
	/// capability set offers it.
	/// </summary>
	[Flags]
	public enum DarkModeStyle
	{
		Light = 0,
		Dark = 1,
		Auto = 2,
		Full = 4,
		DarkWithDynamicColor = 8,
		OledDarkWithDynamicColor = 16
	}
}

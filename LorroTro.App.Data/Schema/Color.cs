namespace LorroTro.App.Data.Schema
{
	/// <summary>
	/// Accent and theme colours; stored as an int in display_color columns.
	/// </summary>
	public enum Color
	{
		None,
		Blue,
		Green,
		Red,
		Purple,
		Orange,
		Pink,
		DeepPurple,
		LightBlue,
		Teal,
		Olive,
		Grey,
		Black,
		Primary,
		Warning,
		DarkModeBackground,
		DarkModeText,
		DarkModeTextFaded,
		DarkModeTextInverse,
		LightModeBackground,
		LightModeText,
		LightModeTextInverse
	}
}

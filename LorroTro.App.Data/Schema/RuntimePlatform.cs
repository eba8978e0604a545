namespace LorroTro.App.Data.Schema
{
	/// <summary>
	/// Platform the app runs on. The zero value is neither platform, so an unset value makes
	/// MainContext throw.
	/// </summary>
	public enum RuntimePlatform
	{
		None,
		Android,
		iOS
	}
}

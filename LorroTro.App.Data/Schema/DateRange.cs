namespace LorroTro.App.Data.Schema
{
	/// <summary>
	/// Energy history ranges; stored as an int in default_date_range.
	/// </summary>
	public enum DateRange
	{
		Today,
		Yesterday,
		LastTwentyFourHours,
		ThisWeek,
		LastSevenDays,
		ThisMonth,
		LastThirtyDays
	}
}

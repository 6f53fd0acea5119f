/// <summary>
/// Integer codes for highlight groups, with a parallel Description enum for readable names.
/// </summary>
public struct HighlightsGroup {
	public const int All = 0;
	public const int Table = 1;
	public const int Dispenser = 2;
	public const int Flask = 3;
	public const int Storages = 4;
	public const int Depot = 5;
	public const int Background = 98;
	public const int Others = 99;

	/// <summary>
	/// These members are numbered 0 to 7, so Background is 6 and Others is 7 rather than 98 and 99.
	/// Casting a constant gives the matching name only for 0 to 5.
	/// </summary>
	public enum Description {
		All,
		Table,
		Dispenser,
		Flask,
		Storages,
		Depot,
		Background,
		Others
	}
}

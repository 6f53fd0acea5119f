/// <summary>
/// Player kind codes, with a Description enum that gives a name for each code.
/// </summary>
public struct PlayerType {
	public const int Placeholder = 0;
	public const int Pending_invite = 1;
	public const int Human_Local = 2;
	public const int Human_Online = 3;
	public const int AI_EASY = 4;
	public const int AI_HARD = 5;
	public const int AI_TUTORIAL = 10;

	public enum Description {
		Placeholder,
		Pending_invite,
		Human_Local,
		Human_Online,
		AI_EASY,
		AI_HARD,
		/// <summary>
		/// This member is set to 10 explicitly so that it matches AI_TUTORIAL. The earlier members
		/// already match 0 to 5 through their order.
		/// </summary>
		AI_TUTORIAL = 10
	}
}

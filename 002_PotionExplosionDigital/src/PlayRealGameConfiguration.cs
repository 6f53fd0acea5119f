/// <summary>
/// Options for starting a game: a ranked flag, a time limit index and invited buddy ids.
/// </summary>
public struct PlayRealGameConfiguration {
	public bool isRanked;
	public int timeLimitIndex;
	public int[] invitedBuddys;
}

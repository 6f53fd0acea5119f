using LSA.Logic.GenericInfrastructure;

/// <summary>
/// Score breakdown for one player: final score, per-potion scores, skill and professor token
/// counts, winner flag and player type.
/// </summary>
public struct PlayerScoreInfoGraphic {
	public string name;
	public CoatOfArms coatOfArms;
	public int localId;
	public int finalScore;
	public int[] potionsScores;
	public int skillTokensThreeInARowCount;
	public bool skillTokenOneOfEach;
	public int professorTokenCount;
	public bool isWinner;
	public int playerType;
}

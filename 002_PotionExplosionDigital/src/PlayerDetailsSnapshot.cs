/// <summary>
/// What the profile popup of one player shows: name, crest, buddy flag, and snapshots of the flask, depot,
/// brewing table, skill tokens and score.
/// </summary>
public class PlayerDetailsSnapshot {
	public string Name;
	public CoatOfArms CoatOfArms;
	public bool IsBuddy;

	public FlaskSlotSnapshot[] FlaskSnapshot;
	public DepotSlotSnapshot[] DepotSnapshot;
	public GraphicPotionInstance[] BrewingTableSnapshot;
	public DepotTokensInfo SkillTokens;
	public PlayerScoreInfoGraphic ScoreDetails;
}

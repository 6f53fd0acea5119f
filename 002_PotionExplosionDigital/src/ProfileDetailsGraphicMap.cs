/// <summary>
/// The latest details of every player, by local id, for the profile-details popup.
/// </summary>
public class ProfileDetailsGraphicMap
{
	public PlayerDetailsSnapshot[] Players { get; private set; }

	public ProfileDetailsGraphicMap(PlayerInfoGraphic[] infos)
	{
		Players = new PlayerDetailsSnapshot[infos.Length];
	}

	public void UpdateAllDetails(PlayerDetailsSnapshot[] details)
	{
		for (int i = 0; i < details.Length && i < Players.Length; ++i)
			Players[i] = details[i];
	}
}

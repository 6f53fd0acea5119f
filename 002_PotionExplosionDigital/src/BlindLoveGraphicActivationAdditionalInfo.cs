/// <summary>
/// Elixir of Blind Love: one row per opponent that can be robbed, its flask ingredients followed by
/// its profile.
/// </summary>
public class BlindLoveGraphicActivationAdditionalInfo : IPotionAttivationGraphicInfo
{
	public int[][] opponentsFlasks;

	public BlindLoveGraphicActivationAdditionalInfo(int[][] opponentsFlasks)
	{
		this.opponentsFlasks = opponentsFlasks;
	}
}

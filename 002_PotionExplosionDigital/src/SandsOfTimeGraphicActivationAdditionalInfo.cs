/// <summary>
/// Sands of Time: the depot, to tell which exhausted potions may be used again.
/// </summary>
public class SandsOfTimeGraphicActivationAdditionalInfo : IPotionAttivationGraphicInfo
{
	public DepotSlotSnapshot[] depotSnapshot;

	public SandsOfTimeGraphicActivationAdditionalInfo(DepotSlotSnapshot[] depotSnapshot)
	{
		this.depotSnapshot = depotSnapshot;
	}
}

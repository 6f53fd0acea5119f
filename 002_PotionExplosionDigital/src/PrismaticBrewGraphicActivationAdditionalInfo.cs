/// <summary>
/// Prismatic Joy: the recipe places the flask marbles may fill, per brewing-table potion.
/// </summary>
public class PrismaticBrewGraphicActivationAdditionalInfo : IPotionAttivationGraphicInfo
{
	public PrismaticBrewAvailableInteractionStep[] brews;

	public PrismaticBrewGraphicActivationAdditionalInfo(PrismaticBrewAvailableInteractionStep[] brews)
	{
		this.brews = brews;
	}
}

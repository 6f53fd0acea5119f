/// <summary>
/// What a potion activation carries beyond the potion itself, for the graphic and the
/// interactions that resolve its effect (Prismatic Joy, Blind Love, Sands of Time).
/// </summary>
public interface IPotionAttivationGraphicInfo
{
}

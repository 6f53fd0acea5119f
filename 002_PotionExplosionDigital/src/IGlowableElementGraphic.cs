/// <summary>
/// Graphic element whose glow can be switched on or off and read back.
/// </summary>
public interface IGlowableElementGraphic {
	bool Glow { get; set; }
}

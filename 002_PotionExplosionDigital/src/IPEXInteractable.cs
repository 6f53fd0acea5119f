/// <summary>
/// Flag, both readable and settable, for whether an object accepts interaction.
/// </summary>
public interface IPEXInteractable {
	bool IsInteractable { set; get; }
}

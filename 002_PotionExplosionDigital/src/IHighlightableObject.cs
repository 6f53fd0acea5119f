/// <summary>
/// Highlightable object that carries an integer tag and a string tag alongside its highlight state.
/// </summary>
public interface IHighlightableObject {
	int IntTag { set; get; }
	string StringTag { set; get; }

	bool Highlighted { set; get; }
}

/// <summary>
/// Switches whole highlight groups on or off, selected by integer group tag.
/// </summary>
public class AnimatorHighlightManager : HighlightManager
{
    public void TurnOnHighlights(int groupId)
    {
        SetGroupHighlightEnabled(true, groupId);
    }

    public void TurnOffHighlights(int groupId)
    {
        SetGroupHighlightEnabled(false, groupId);
    }
}

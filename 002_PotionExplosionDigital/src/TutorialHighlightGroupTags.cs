/// <summary>
/// Highlight group ids that tutorial pages and board elements share with HighlightManager; a
/// value equals the matching HighlightsGroup constant.
/// </summary>
public enum TutorialHighlightGroupTags {
	HG_STORAGES = HighlightsGroup.Storages
}

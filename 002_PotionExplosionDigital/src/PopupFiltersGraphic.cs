using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The filter panel of the open-games list: ranked (0 casual, 1 ranked, 2 all) and turn time (an index into
/// DataManager.GameConfiguration.TimeLimits, 8 all). Each step raises FiltersValuesChanged.
/// </summary>
public class PopupFiltersGraphic : MonoBehaviour
{
	public RectTransform popupRoot;
	public Toggle filtersToggle;
	public TextMeshProUGUI rankedLabel;
	public TextMeshProUGUI timeSpanLabel;

	public event Action<int, int> FiltersValuesChanged;

	private int ranked;
	private int timeSpan;

	public void Show(int rankedValue, int timeSpanIndex)
	{
		ranked = rankedValue;
		timeSpan = timeSpanIndex;
		refresh();
		popupRoot.gameObject.SetActive(true);
	}

	public void Hide()
	{
		popupRoot.gameObject.SetActive(false);
	}

	/// <summary>UI: the ranked filter's next value.</summary>
	public void OnNextRanked()
	{
		ranked = (ranked + 1) % DataManager.Filters.RankFilterPossibleValueCount;
		changed();
	}

	/// <summary>UI: the time filter's next value.</summary>
	public void OnNextTimeSpan()
	{
		timeSpan = (timeSpan + 1) % DataManager.Filters.TimeSpanFilterPossibleValueCount;
		changed();
	}

	private void changed()
	{
		refresh();
		if (FiltersValuesChanged != null)
			FiltersValuesChanged(ranked, timeSpan);
	}

	private void refresh()
	{
		rankedLabel.text = DataManager.Filters.GetRankedDescription(ranked);
		timeSpanLabel.text = DataManager.Filters.GetTimeSpanIndexDescription(timeSpan);
	}
}

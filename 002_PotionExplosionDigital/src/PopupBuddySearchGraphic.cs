using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "add a friend by login name" popup: a name field, a search button, a searching state and an error line.
/// </summary>
public class PopupBuddySearchGraphic : MonoBehaviour
{
	public InputField searchField;
	public Button searchButton;
	public GameObject searchingIndicator;
	public GameObject errorFeedbackObject;
	public TextMeshProUGUI errorFeedbackLabel;

	public event Action<string> SearchAndTryAddBuddy;
	public event Action<string> SearchValueChanged;

	public void ToggleSearchingState(bool searching)
	{
		searchingIndicator.SetActive(searching);
		searchField.interactable = !searching;
		searchButton.interactable = !searching && !string.IsNullOrEmpty(searchField.text);
	}

	public void AllowBuddySearch(bool allow)
	{
		searchButton.interactable = allow;
	}

	/// <summary>UI: the name field changed.</summary>
	public void OnSearchValueChanged(string value)
	{
		if (SearchValueChanged != null)
			SearchValueChanged(value);
	}

	/// <summary>UI: the search button.</summary>
	public void OnSearch()
	{
		if (SearchAndTryAddBuddy != null)
			SearchAndTryAddBuddy(searchField.text);
	}
}

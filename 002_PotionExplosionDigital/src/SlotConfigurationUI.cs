/*
 * Forwards button clicks, by button index, and input field interactions to the subscribers of its
 * two events; when nothing is subscribed, a call does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class SlotConfigurationUI : MonoBehaviour
{
	public TextMeshProUGUI[]				labels;
	public Button[]							buttons;
	public InputField						inputField;

	public event Action<int>						ButtonInteractionOccurred;
	public event Action<InputField>					InputFieldInteractionOccurred;

	public void OnButtonInteractionOccurred(int buttonIndex)
	{
		if( ButtonInteractionOccurred != null )
			ButtonInteractionOccurred(buttonIndex);
	}

	public void OnInputFieldInteractionOccurred(InputField i)
	{
		if( InputFieldInteractionOccurred != null )
			InputFieldInteractionOccurred(i);
	}
}

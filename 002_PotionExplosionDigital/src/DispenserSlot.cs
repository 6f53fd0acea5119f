/*
 * Holds one dispenser slot's content, animator and highlight references; IsInteractable keeps the
 * flag and the optional button in step.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DispenserSlot
{
	public SlotIndex index;

	public RectTransform content;

	public Animator contentAnima;

	public bool interactable;

	public IHighlightableObject highlightController;

	public Button button;

	public bool IsInteractable
	{
		get
		{
			return interactable;
		}
		set
		{
			interactable = value;
			if (button != null)
			{
				button.interactable = value;
			}
		}
	}
}

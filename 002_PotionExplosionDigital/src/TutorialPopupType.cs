/*
 * Tutorial popup layouts: dynamic, or fixed at the bottom or on the left.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public enum TutorialPopupType {
	dynamic,
	static_bottom,
	static_left
}

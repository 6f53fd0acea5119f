/*
 * Pairs a Curvy UI spline with a SplineController and a content RectTransform placed under
 * contentRoot, and relays the controller's control-point and end-point events to subscribers. The
 * Spline setter and UpdateControllerSplineRef keep the controller pointed at the stored spline.
 * The instance owns its content: replacing it destroys the previous GameObject, while
 * RetainAndCleanControllerContent hands it back without destroying it.
 */
using UnityEngine;
using System.Collections;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;

public class IngredientSplineInstance : MonoBehaviour {
	
	[HideInInspector]
	public CurvyUISpline buildedSpline;
    [HideInInspector]
	public SplineController ingredientController;
	
	public RectTransform contentRoot;
	
	public event System.Action<IngredientSplineInstance> SplineControlPointReached;
	public event System.Action<IngredientSplineInstance> SplineEndReached;
	
	
	RectTransform content;
	
	public CurvyUISpline Spline {
		get {
			return buildedSpline;
		}
		set {
			// Unchanged values are skipped; with no controller, only the field is updated.
			if(buildedSpline != value) {
				buildedSpline = value;
                if (ingredientController != null) {
                    ingredientController.Spline = value;
                }
			}
		}
	}

	public RectTransform ControllerContent {
		get {
			return content;
		}
		set {
			// The old content's GameObject is destroyed before the new one is parented, and
			// assigning null just clears it.
			if(content != null) {
				Destroy(content.gameObject);
				content = null;
			}
			if(value != null) {
				content = value;
				content.SetParent(contentRoot);
				// Reset to unit scale at the root's origin; UpdateControllerContent does the same
				// with a caller-chosen scale.
				content.localScale = Vector3.one;
				content.localPosition = Vector3.zero;
			}
		}
	}
	
	public void Track_OnControlPointReached(CurvySplineMoveEventArgs e) {
		if(SplineControlPointReached != null) SplineControlPointReached(this);
    }

	public void Track_OnEndPointReached(CurvySplineMoveEventArgs e) {
		// The end event reaches subscribers one frame later through a coroutine, which needs this
		// GameObject to be active.
		StartCoroutine(forwardSplineEndReached());
    }
	
	IEnumerator forwardSplineEndReached() {
		yield return null;
		if(SplineEndReached != null) SplineEndReached(this);
	}
	
	/// <summary>
	/// Call this method when spline instance is taken from pool and assigned to current caller
	/// </summary>
	public void UpdateControllerSplineRef() {
		// No null check, so ingredientController must already be set.
		ingredientController.Spline = buildedSpline;
	}
	
	public RectTransform RetainAndCleanControllerContent() {
		// Forgets the content so a later assignment will not destroy it; the caller takes
		// ownership.
		RectTransform cache = content;
		content = null;
		return cache;
	}
	
	/// <summary>
	/// Same replacement rules as the ControllerContent setter, but with a caller-chosen scale.
	/// </summary>
	public void UpdateControllerContent(RectTransform nContent, Vector3 contentScale) {
		if(content != null) {
			Destroy(content.gameObject);
			content = null;
		}
		if(nContent != null) {
			content = nContent;
			content.SetParent(contentRoot);
			content.localScale = contentScale;
			content.localPosition = Vector3.zero;
		}
	}
	
}

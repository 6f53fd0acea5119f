/*
 * Lets the user draw a Curvy spline by dragging: OnBeginDrag clears the spline, resets the
 * controller and adds a control point at the pointer. OnDrag adds a point whenever the pointer has
 * moved at least stepDistance from the last one, and OnEndDrag starts the controller playing along
 * the drawn path. Positions come from Camera.main world coordinates or, with useCameraOverlay,
 * from viewport coordinates rescaled to a box of plus or minus mainCameraSize. DragEnded turns the
 * internal drag state into a DragEndResult and reports it with the last control point.
 */
using UnityEngine;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using UnityEngine.EventSystems;

public class StandaloneIngredientSplineDrawer : IDragSource {
	
	
	public bool useCameraOverlay;
	
	public CurvySpline drawedSpline;
	public SplineController controller;
	
	/// <summary>
	/// Int constants used as a state set; DragEnded relies on their numeric values.
	/// </summary>
	private struct CurrentDragState {
		public const int none = 0;
		public const int dragging = 1;
		public const int cancelled = 2;
		public const int ended = 3;
	}

	public int mainCameraSize = 5;
	public float stepDistance = 30;

	Vector3 mLastControlPointPos;

	/// <summary>
	/// Starts at 0, which is none.
	/// </summary>
	int state;

	void Start() {
		IsActive = true;
	}

	public override void OnBeginDrag(PointerEventData eventData) {
		if(!IsActive) return;
		if(drawedSpline == null || !drawedSpline.IsInitialized) return;
		state = CurrentDragState.dragging;
		
		var firstPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		
		if(useCameraOverlay) {
			// With mainCameraSize 5, viewport 0.5 gives 0.5*10-5 = 0 (centre) and 1 gives 5; x is
			// then scaled by the aspect ratio so both axes share units.
			var firstPointVPS = Camera.main.ScreenToViewportPoint(Input.mousePosition) * mainCameraSize * 2 - Vector3.one * mainCameraSize;
			firstPoint = new Vector3(firstPointVPS.x * Camera.main.aspect, firstPointVPS.y, 0);
		}
		
		drawedSpline.Clear();
		if(controller != null) {
			controller.Stop();
			controller.Prepare();
		}
		//set offset of first cp
		mLastControlPointPos = firstPoint;
		addCP(mLastControlPointPos);
	}

	public override void OnDrag(PointerEventData eventData) {
		Vector3 mp;
		if(useCameraOverlay) {
			var mpVPS = Camera.main.ScreenToViewportPoint(Input.mousePosition) * mainCameraSize * 2 - Vector3.one * mainCameraSize;
			mpVPS.x *= Camera.main.aspect; mpVPS.z = 0;
			mp = mpVPS;
		}
		else {
			mp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		}
		
		var x = (mp - mLastControlPointPos).magnitude;
		// stepDistance is measured in whichever space was chosen above, so its default of 30 means
		// different distances in world and overlay space.
		if(x >= stepDistance) {
			mLastControlPointPos = mp;
			addCP(mLastControlPointPos);
		}
		
		// Reports the last control point, not the raw pointer position.
		if(OnDragging != null) OnDragging(this, mLastControlPointPos);
	}
	
	public override void OnEndDrag(PointerEventData eventData) {
		// Proceeds only when dragging or ended; the controller plays only if it is not already
		// playing, and first fires "drag" on the first Animator found under it.
		if(!IsActive || (state != CurrentDragState.dragging && state != CurrentDragState.ended )) return;
		
		if(controller != null && !controller.IsPlaying) {
			var bc = controller.GetComponentInChildren<Animator>();
			if(bc != null) {
				bc.SetTrigger("drag");
			}
			
			controller.Play();
		}
	}
	
	void ElementDropped(DroppableElement element, PointerEventData eventData){
		// Marks the drag as ended so DragEnded reports the non-cancelled result.
		state = CurrentDragState.ended;
	}
	
	public override DragEndResult DragEnded(DroppableElement draggedElement) {
		// dragging maps to the cancelled constant (2); otherwise state-2 is used, so ended (3)
		// gives 1 and none (0) gives -2.
		var result = (DragEndResult)(state == CurrentDragState.dragging?
			CurrentDragState.cancelled : state-2);
		
		if(OnDragEnded != null) OnDragEnded(this, result, mLastControlPointPos);
		
		return result;
	}
	
	public override void OnDragCanceled(DroppableElement element) {
	}

	/// <summary>
	/// Appends a segment at the end of the spline and places it at the given local position.
	/// </summary>
	CurvySplineSegment addCP(Vector3 cpPoint) {
		var cp = drawedSpline.Add();
		cp.localPosition = cpPoint;
		return cp;
	}
	
	
}

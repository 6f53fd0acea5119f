/*
 * Lets the player draw a Curvy spline under a UI context with pointer input. In Free mode, the
 * stroke gains a control point each time the pointer moves stepDistance; in Rope mode, it is a
 * two-point rope whose end follows the pointer. StartDraw converts the screen position, sets the
 * state to drawing and starts initDraw, which destroys the previous draw, clones the spline prefab
 * and adds the first point once the spline is initialized. Draw then adds or moves points,
 * FinalizeDraw marks the draw ended and keeps it, and CancelDraw returns to idle and destroys the
 * draw.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class IngredientSplineDrawer : MonoBehaviour
{   
    public enum DrawMode
    {
        Rope, Free
    }
    
    /// <summary>
    /// State codes stored in state. Ended is not idle, so IsDrawing stays true after FinalizeDraw
    /// until CancelDraw runs.
    /// </summary>
    struct CurrentState
    {
        public const int idle = 0;
        public const int drawing = 1;
        public const int ended = 3;
    }
    
    public bool useCameraOverlay;
    
    public RectTransform context, splineInstanceRef, brushRef;
    
    private IngredientSplineInstance currentDraw;
    public DrawMode drawMode;
    private Vector3 mLastControlPointPos;    
    private int state = 0;
    
    /// <summary>
    /// Half-height of the coordinate range used when useCameraOverlay is on. stepDistance is the
    /// minimum move between Free-mode points, in the same units as the converted positions.
    /// </summary>
    public int mainCameraSize = 5;
    public float stepDistance = 30f;
    
    public IngredientSplineInstance SplineInstance
    {
        get
        {
            return currentDraw;
        }
    }
    
    public bool IsActive
    {
        get;
        set;            
    }

    public bool IsDrawing
    {
        get
        {
            return state != CurrentState.idle;
        }
    }

    // Use this for initialization
    void Start ()
    {
        IsActive = true;
    }    
    
    public void ReadyForNewDraw (bool destroyCurrentDraw)
    {
        if (destroyCurrentDraw && currentDraw != null)
        {
            Destroy(currentDraw.gameObject);
        }
        
        currentDraw = null;
    }
    
    /// <summary>
    /// Refuses only while drawing, so a new draw can start from the ended state.
    /// </summary>
    public void StartDraw(Vector3 mousePosition)
    {
        if (!IsActive || state == CurrentState.drawing)
        {
            return;
        }
        
        state = CurrentState.drawing;
        
        var worldPos = Camera.main.ScreenToWorldPoint(mousePosition);
        worldPos.z = 0;

        if (useCameraOverlay)
        {
            // Maps viewport 0..1 to -mainCameraSize..mainCameraSize, then scales x by the camera
            // aspect. For example, viewport (0.75,0.5) with size 5 gives (2.5,0), and x then
            // becomes 2.5 times aspect; rebuilding the vector sets z to 0.
            worldPos = Camera.main.ScreenToViewportPoint(mousePosition) * mainCameraSize * 2 -  Vector3.one * mainCameraSize;
            worldPos = new Vector3 (worldPos.x * Camera.main.aspect, worldPos.y);
        }
        
        mLastControlPointPos = worldPos;

        // initDraw runs synchronously up to its first yield, so currentDraw already refers to the
        // new clone when this returns.
        StartCoroutine( initDraw(mLastControlPointPos) );
    }
    
    private IEnumerator initDraw (Vector3 startingPoint)
    {
        ReadyForNewDraw(true);

        var splineInstance = Instantiate(splineInstanceRef) as RectTransform;        
        splineInstance.SetParent(context);
        splineInstance.localScale = Vector3.one;
        splineInstance.position = Vector3.zero;

        currentDraw = splineInstance.GetComponent<IngredientSplineInstance>();
        var draw = currentDraw;

        // Waits only while this clone is still the current draw and has not been destroyed. A
        // newer StartDraw or a cancel ends the wait, and the coroutine then exits without touching
        // the newer draw.
        while (currentDraw == draw && draw != null && !draw.buildedSpline.IsInitialized)
        {
            yield return null;
        }
        
        if (currentDraw != draw || draw == null) { yield break; }
        
        currentDraw.buildedSpline.UsePooling = false;

        if (drawMode == DrawMode.Rope)
        {
            var lineRenderer = splineInstance.GetComponentInChildren<LineRenderer>();
            // Rope mode expects a LineRenderer among the clone's children.
            lineRenderer.sortingLayerName = "Particles";
        }

        addCP(startingPoint);
    }
    
    /// <summary>
    /// Needs a prior StartDraw so that currentDraw is set; Draw itself does not check state or
    /// IsActive.
    /// </summary>
    public void Draw (Vector3 mousePosition)
    {
        if (!currentDraw.buildedSpline.IsInitialized)
        {
            return;
        }
        
        var worldPos = mLastControlPointPos;
        
        if (useCameraOverlay)
        {
            var newPivot = Camera.main.ScreenToViewportPoint(mousePosition) * mainCameraSize * 2 - Vector3.one * mainCameraSize;
            newPivot.x *= Camera.main.aspect;
            newPivot.z = 0;

            worldPos = newPivot;
        }
        else
        {
            worldPos = Camera.main.ScreenToWorldPoint(mousePosition);
        }
        worldPos.z = 0;
        
        switch (drawMode)
        {       
            case DrawMode.Free:
                
                float dist = (worldPos - mLastControlPointPos).magnitude;            
                // For example, with stepDistance 30, a last point at (0,0) and the pointer at
                // (18,24), the distance is 30, so a point is added.
                if (dist >= stepDistance)
                {
                    mLastControlPointPos = worldPos;
                    addCP( worldPos );
                }
                break;
            
            case DrawMode.Rope:
                // The rope keeps two points: the first pointer move adds the second point, and
                // later moves only relocate it. With no points yet, before initDraw has added the
                // first, nothing happens.
                if (currentDraw.buildedSpline.ControlPointCount == 1)
                {
                    mLastControlPointPos = worldPos;
                    addCP( worldPos );
                }
                else if (currentDraw.buildedSpline.ControlPointCount > 1)
                {
                    currentDraw.buildedSpline.ControlPoints[1].localPosition = worldPos;
                }
                break;
            
            default:
                break;
            
        }
    }   
    
    
    /// <summary>
    /// Only marks the draw as ended; the spline is kept.
    /// </summary>
    public void FinalizeDraw(Vector3 mousePosition)
    {
        if (!IsActive ||
            !(state == CurrentState.drawing || state == CurrentState.ended)) { return ; }
        
        state = CurrentState.ended;
    }
    
    
    public void CancelDraw()
    {
        if (!IsActive ||
            !((state == CurrentState.drawing) || (state == CurrentState.ended))
            ) { return; }

        state = CurrentState.idle;
        ReadyForNewDraw(true);
    }
    
    
    /// <summary>
    /// Positions are local to the clone, which initDraw places at world zero.
    /// </summary>
    private FluffyUnderware.Curvy.CurvySplineSegment addCP(Vector3 cpPoint)
    {
        var newCP = currentDraw.buildedSpline.Add();
        newCP.localPosition = cpPoint;
        
        return newCP;
    }
}

/*
 * Moves UI ingredient objects along Curvy splines between two positions, keeping one pooled spline
 * per movement so finished ones are reused. Each public coroutine takes an instance from
 * ReadyMovementInstance, either initializes it or shows its spline again, rebuilds the control
 * points from the start, the end and a SplineBlueprint of offsets, resets and prepares the
 * controller, and plays it one frame later. When the controller reaches the end,
 * onControllerReachedSplineEnd stops it, hides the spline, runs the stored callback and moves the
 * instance from the active pool to the exhausted pool. A blueprint left null is replaced by the
 * hard-coded default from its SetDefaultSplineBlueprint method the first time a spline of that
 * kind is built.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PEX.Extentions;

/// <summary>
/// Callers run the public movement methods as coroutines on this component. The brew, flask-brew,
/// restore and SSpline variants can be yielded on to wait for arrival when no callback is passed.
/// </summary>
public class IngredientSplineBuilder : MonoBehaviour
{
    /// <summary>
    /// Holds two take-off offsets, which are added to the spline's first control point, and two
    /// landing offsets, which are added to its last one. Only x and y are added to local positions,
    /// so z is left as it was.
    /// </summary>
    [System.Serializable]
    public class SplineBlueprint
    {
        public Vector2[] takeOffPath, landingPath;
        
        public SplineBlueprint()
        {
            // A fresh blueprint has two zero vectors in each path, so its offset points sit
            // exactly on the start and the end.
            takeOffPath = new Vector2[2];
            landingPath = new Vector2[2];
        }
        
        public void SetTakeOffPath(Vector2 firstCP, Vector2 secondCP)
        {
            // Reallocates when the array is missing or has a different length, because the build
            // methods read indices 0 and 1 of each path.
            if (takeOffPath == null || takeOffPath.Length != 2)
            {
                takeOffPath = new Vector2[2];
            }
            
            takeOffPath[0] = firstCP;
            takeOffPath[1] = secondCP;
        }
        
        public void SetLandingPath(Vector2 firstCP, Vector2 secondCP)
        {
            if (landingPath == null || landingPath.Length != 2)
            {
                landingPath = new Vector2[2];
            }
            
            landingPath[0] = firstCP;
            landingPath[1] = secondCP;
        }
    }
    
    /// <summary>
    /// One pooled movement: its spline clone, the endpoints of the current trip and the callback to
    /// run on arrival. It keeps its spline between trips, so only its first use pays for Init.
    /// </summary>
    private class MovementInstance
    {
        public Vector3 splineStart, splineEnd;
        public IngredientSplineInstance spline;
        public System.Action doneCallback;
        
        /// <summary>
        /// False until Init has assigned spline; ReadyMovementInstance hands out uninitialized
        /// instances when the exhausted pool is empty.
        /// </summary>
        public bool Initialized => spline != null;
        
        public FluffyUnderware.Curvy.CurvyUISpline BuildedSpline => spline.buildedSpline;
        public FluffyUnderware.Curvy.CurvyController IngredientController => spline.ingredientController;
        
        /// <summary>
        /// Straight-line distance between the endpoints; for example, (0,0,0) to (3,4,0) gives 5.
        /// </summary>
        public float SplineLinearDistance 
        {
            get
            {
                return Vector3.Distance(splineStart, splineEnd);
            }
        }
        
        /// <summary>
        /// Clones the spline prefab under the given parent at local origin and unit scale, then
        /// yields each frame until the Curvy spline reports itself initialized. Callers yield on it
        /// before adding control points.
        /// </summary>
        public IEnumerator Init(RectTransform splineRef, RectTransform splineParent)
        {
            var splineInstance = Instantiate(splineRef) as RectTransform;
            splineInstance.SetParent(splineParent);
            splineInstance.localScale = Vector3.one;
            splineInstance.localPosition = Vector3.zero;
            
            spline = splineInstance.GetComponent<IngredientSplineInstance>();
            // ResetOnStop and SingleShot are set only here, and the values carry over each time
            // the instance is reused.
            spline.ingredientController.ResetOnStop = true;
            spline.ingredientController.SingleShot = false;
            spline.gameObject.SetActive(true);
            
            while (!spline.buildedSpline.IsInitialized)
            {
                yield return null;
            }
        }
    }
    
    /// <summary>
    /// The prefab is cloned once per pooled movement, and the clones are parented to context.
    /// Content that has finished moving is also reparented to context.
    /// </summary>
    public RectTransform splineInstanceRef;
    public RectTransform context;
    public Camera cameraRef;
    
    private MovementInstance mInstance;
    /// <summary>
    /// Instances move from active to exhausted in onControllerReachedSplineEnd, and back from
    /// exhausted to active in ReadyMovementInstance.
    /// </summary>
    private List<MovementInstance> exhaustedSplinesPool;
    private List<MovementInstance> activeSplinesPool;
    private List<MovementInstance> queuedMovements;
    
    /// <summary>
    /// Offsets used by the four blueprint build methods; a null blueprint is replaced by its
    /// default when a spline of that kind is next built.
    /// </summary>
    public SplineBlueprint store_SplineBlueprint;
    public SplineBlueprint brew_SplineBlueprint;
    public SplineBlueprint flaskBrew_SplineBlueprint;
    public SplineBlueprint flaskRestore_SplineBlueprint;
    
    private void Awake()
    {
        exhaustedSplinesPool = new List<MovementInstance>();
        activeSplinesPool = new List<MovementInstance>();
        queuedMovements = new List<MovementInstance>();
    }
    
    private void Start()
    {
        
    }
    
    /// <summary>
    /// Reuses an exhausted instance when one exists and otherwise creates an uninitialized one.
    /// Either way, the instance is added to the active pool before it is returned.
    /// </summary>
    private MovementInstance ReadyMovementInstance()
    {
        var ret = null as MovementInstance;
        if (exhaustedSplinesPool.Count > 0)
        {
            ret = exhaustedSplinesPool.GetAndRemoveLast();
        }
        else
        {
            ret = new MovementInstance();
        }
        activeSplinesPool.Add(ret);
        return ret;
    }
    
    /// <summary>
    /// Moves ingredient from startPosition to stockPosition using the store blueprint. Unlike the
    /// other movement methods, it never waits for arrival: it finishes right after Play, and when
    /// doneCallback is null nothing is called on arrival.
    /// </summary>
    public IEnumerator StoreIngredient(Vector3 startPosition, Vector3 stockPosition, RectTransform ingredient, System.Action doneCallback = null)
    {
        var stockMovement = ReadyMovementInstance();
        
        // The end handler is subscribed only on first initialization. The lambda captures this
        // instance, so later reuses still reach the right handler without adding more
        // subscriptions.
        if (!stockMovement.Initialized)
        {
            yield return StartCoroutine(stockMovement.Init(splineInstanceRef, context));
            stockMovement.spline.SplineEndReached += (s) => onControllerReachedSplineEnd(s, stockMovement);
        }
        else
        {
            // A reused spline was hidden by the end handler, so it is shown again before it is
            // rebuilt.
            stockMovement.spline.buildedSpline.gameObject.SetActive(true);
        }
        
        stockMovement.spline.ControllerContent = ingredient;
        stockMovement.splineStart = startPosition;
        stockMovement.splineEnd = stockPosition;
        stockMovement.doneCallback = null;
        stockMovement.doneCallback = doneCallback;
        
        buildStoreMovementSpline(stockMovement);
        
        // Both positions are reset to 0 so the controller starts at the first control point.
        // Prepare runs only after the new control points exist.
        stockMovement.IngredientController.AbsolutePosition = 0;
        stockMovement.IngredientController.InitialPosition = 0;
        stockMovement.spline.ingredientController.Prepare();
        
        // Play is issued one frame after Prepare.
        yield return null;
        
        // The drag trigger is set only when an Animator exists among the controller's children;
        // content without one still moves.
        var anima = stockMovement.IngredientController.GetComponentInChildren<Animator>();
        if (anima != null)
        {
            anima.SetTrigger("drag");
        }
        stockMovement.IngredientController.Play();
    }
    
    /// <summary>
    /// Builds six control points: the start, two take-off points, the end, and two landing points.
    /// Both take-off offsets are measured from ControlPoints[0] rather than chained from one to the
    /// next. Each landing point is inserted before the point placed just before it, so the tail
    /// reads landingCP1, landingCP0, end. For example, an end at local (0,0) with the default store
    /// blueprint gives (-350,250), (-100,250), (0,0).
    /// </summary>
    private void buildStoreMovementSpline(MovementInstance moveInstance)
    {
        if (store_SplineBlueprint == null)
        {
            SetDefaultSplineBlueprint_STORE();
        }
        
        moveInstance.BuildedSpline.Clear();
        // Start and end are placed by world position, while the offset points are placed by local
        // position, so blueprint values are in the spline's local units.
        moveInstance.BuildedSpline.Add().position = moveInstance.splineStart;
        
        var t0takeOffVector = moveInstance.BuildedSpline.ControlPoints[0].localPosition;
        t0takeOffVector.x += store_SplineBlueprint.takeOffPath[0].x;
        t0takeOffVector.y += store_SplineBlueprint.takeOffPath[0].y;
        moveInstance.BuildedSpline.InsertAfter(null).localPosition = t0takeOffVector;
        
        var t1takeOffVector = moveInstance.BuildedSpline.ControlPoints[0].localPosition;
        t1takeOffVector.x += store_SplineBlueprint.takeOffPath[1].x;
        t1takeOffVector.y += store_SplineBlueprint.takeOffPath[1].y;
        moveInstance.BuildedSpline.InsertAfter(null).localPosition = t1takeOffVector;

        var normal = (moveInstance.splineStart - moveInstance.splineEnd).normalized;

        var splineEndCP = moveInstance.BuildedSpline.Add();
        splineEndCP.position = moveInstance.splineEnd;
        
        var t0landingVector = splineEndCP.localPosition;
        var landingCP0 = moveInstance.BuildedSpline.InsertBefore(splineEndCP);        
        t0landingVector.x += store_SplineBlueprint.landingPath[0].x;
        t0landingVector.y += store_SplineBlueprint.landingPath[0].y;
        landingCP0.localPosition = t0landingVector;
        
        
        var t1landingVector = splineEndCP.localPosition;
        var landingCP1 = moveInstance.BuildedSpline.InsertBefore(landingCP0);        
        t1landingVector.x += store_SplineBlueprint.landingPath[1].x;
        t1landingVector.y += store_SplineBlueprint.landingPath[1].y;
        landingCP1.localPosition = t1landingVector;
        
        // Refresh rebuilds the curve once all six points are placed.
        moveInstance.BuildedSpline.Refresh();
    }
    
    /// <summary>
    /// Follows the same flow as StoreIngredient with the brew blueprint, but the callback is stored
    /// after Prepare, and with no callback the coroutine waits for arrival.
    /// </summary>
    public IEnumerator BrewIngredient(Vector3 startPosition, Vector3 brewPosition, RectTransform ingredient, System.Action doneCallback = null)
    {
        var stockMovement = ReadyMovementInstance();
        
        if (!stockMovement.Initialized)
        {
            yield return StartCoroutine(stockMovement.Init(splineInstanceRef, context));
            stockMovement.spline.SplineEndReached += (s) => onControllerReachedSplineEnd(s, stockMovement);
        }
        else
        {
            stockMovement.spline.buildedSpline.gameObject.SetActive(true);
        }
        
        stockMovement.spline.ControllerContent = ingredient;
        stockMovement.splineStart = startPosition;
        stockMovement.splineEnd = brewPosition;
        
        buildBrewMovementSpline(stockMovement);
        
        stockMovement.BuildedSpline.Refresh();
        
        stockMovement.IngredientController.AbsolutePosition = 0;
        stockMovement.IngredientController.InitialPosition = 0;
        stockMovement.spline.ingredientController.Prepare();
        
        stockMovement.doneCallback = null;
        stockMovement.doneCallback = doneCallback;
        
        yield return null;
        
        var anima = stockMovement.IngredientController.GetComponentInChildren<Animator>();
        if (anima != null)
        {
            anima.SetTrigger("drag");
        }
        
        // With no callback, a flag-setting callback is installed so this coroutine keeps running
        // until the end handler fires, and a caller yielding on it resumes only after arrival.
        // With a callback, it returns right after Play.
        if (doneCallback == null)
        {
            bool done = false;
            doneCallback = () => done = true;
            stockMovement.doneCallback = doneCallback;
            
            stockMovement.IngredientController.Play();
            while (!done)
            {
                yield return null;
            }
        }
        else
        {
            stockMovement.IngredientController.Play();
        }
    }
    
    /// <summary>
    /// Uses the same six-point layout as buildStoreMovementSpline, read from brew_SplineBlueprint.
    /// </summary>
    private void buildBrewMovementSpline(MovementInstance moveInstance)
    {
        if (brew_SplineBlueprint == null)
        {
            SetDefaultSplineBlueprint_BREW();
        }
        
        moveInstance.BuildedSpline.Clear();
        moveInstance.BuildedSpline.Add().position = moveInstance.splineStart;
        
        var t0takeOffVector = moveInstance.BuildedSpline.ControlPoints[0].localPosition;
        t0takeOffVector.x += brew_SplineBlueprint.takeOffPath[0].x;
        t0takeOffVector.y += brew_SplineBlueprint.takeOffPath[0].y;
        moveInstance.BuildedSpline.InsertAfter(null).localPosition = t0takeOffVector;
        
        var t1takeOffVector = moveInstance.BuildedSpline.ControlPoints[0].localPosition;
        t1takeOffVector.x += brew_SplineBlueprint.takeOffPath[1].x;
        t1takeOffVector.y += brew_SplineBlueprint.takeOffPath[1].y;
        moveInstance.BuildedSpline.InsertAfter(null).localPosition = t1takeOffVector;

        var normal = (moveInstance.splineStart - moveInstance.splineEnd).normalized;
        
        var splineEndCP = moveInstance.BuildedSpline.Add();
        splineEndCP.position = moveInstance.splineEnd;
        
        var t0landingVector = splineEndCP.localPosition;
        var landingCP0 = moveInstance.BuildedSpline.InsertBefore(splineEndCP);        
        t0landingVector.x += brew_SplineBlueprint.landingPath[0].x;
        t0landingVector.y += brew_SplineBlueprint.landingPath[0].y;
        landingCP0.localPosition = t0landingVector;
        
        
        var t1landingVector = splineEndCP.localPosition;
        var landingCP1 = moveInstance.BuildedSpline.InsertBefore(landingCP0);        
        t1landingVector.x += brew_SplineBlueprint.landingPath[1].x;
        t1landingVector.y += brew_SplineBlueprint.landingPath[1].y;
        landingCP1.localPosition = t1landingVector;
        
        moveInstance.BuildedSpline.Refresh();
    }
    
    /// <summary>
    /// Follows the same flow and waiting rule as BrewIngredient, using the flask-brew blueprint.
    /// </summary>
    public IEnumerator FlaskBrew(Vector3 startPosition, Vector3 brewPosition, RectTransform ingredient, System.Action doneCallback = null)
    {
        var stockMovement = ReadyMovementInstance();
        
        if (!stockMovement.Initialized)
        {
            yield return StartCoroutine(stockMovement.Init(splineInstanceRef, context));
            stockMovement.spline.SplineEndReached += (s) => onControllerReachedSplineEnd(s, stockMovement);
        }
        else
        {
            stockMovement.spline.buildedSpline.gameObject.SetActive(true);
        }
        
        stockMovement.spline.ControllerContent = ingredient;
        stockMovement.splineStart = startPosition;
        stockMovement.splineEnd = brewPosition;
        
        buildFlaskBrewMovementSpline(stockMovement);
        
        stockMovement.BuildedSpline.Refresh();
        
        stockMovement.IngredientController.AbsolutePosition = 0;
        stockMovement.IngredientController.InitialPosition = 0;
        stockMovement.spline.ingredientController.Prepare();
        
        stockMovement.doneCallback = null;
        stockMovement.doneCallback = doneCallback;
        
        yield return null;
        
        var anima = stockMovement.IngredientController.GetComponentInChildren<Animator>();
        if (anima != null)
        {
            anima.SetTrigger("drag");
        }
        
        if (doneCallback == null)
        {
            bool done = false;
            doneCallback = () => done = true;
            stockMovement.doneCallback = doneCallback;
            
            stockMovement.IngredientController.Play();
            while (!done)
            {
                yield return null;
            }
        }
        else
        {
            stockMovement.IngredientController.Play();
        }
    }
    
    /// <summary>
    /// Uses the same six-point layout as buildStoreMovementSpline, read from
    /// flaskBrew_SplineBlueprint.
    /// </summary>
    private void buildFlaskBrewMovementSpline(MovementInstance moveInstance)
    {
        if (flaskBrew_SplineBlueprint == null)
        {
            SetDefaultSplineBlueprint_FLASK_BREW();
        }
        
        moveInstance.BuildedSpline.Clear();
        moveInstance.BuildedSpline.Add().position = moveInstance.splineStart;
        
        var t0takeOffVector = moveInstance.BuildedSpline.ControlPoints[0].localPosition;
        t0takeOffVector.x += flaskBrew_SplineBlueprint.takeOffPath[0].x;
        t0takeOffVector.y += flaskBrew_SplineBlueprint.takeOffPath[0].y;
        moveInstance.BuildedSpline.InsertAfter(null).localPosition = t0takeOffVector;
        
        var t1takeOffVector = moveInstance.BuildedSpline.ControlPoints[0].localPosition;
        t1takeOffVector.x += flaskBrew_SplineBlueprint.takeOffPath[1].x;
        t1takeOffVector.y += flaskBrew_SplineBlueprint.takeOffPath[1].y;
        moveInstance.BuildedSpline.InsertAfter(null).localPosition = t1takeOffVector;

        var normal = (moveInstance.splineStart - moveInstance.splineEnd).normalized;
        
        var splineEndCP = moveInstance.BuildedSpline.Add();
        splineEndCP.position = moveInstance.splineEnd;
        
        var t0landingVector = splineEndCP.localPosition;
        var landingCP0 = moveInstance.BuildedSpline.InsertBefore(splineEndCP);        
        t0landingVector.x += flaskBrew_SplineBlueprint.landingPath[0].x;
        t0landingVector.y += flaskBrew_SplineBlueprint.landingPath[0].y;
        landingCP0.localPosition = t0landingVector;
        
        
        var t1landingVector = splineEndCP.localPosition;
        var landingCP1 = moveInstance.BuildedSpline.InsertBefore(landingCP0);        
        t1landingVector.x += flaskBrew_SplineBlueprint.landingPath[1].x;
        t1landingVector.y += flaskBrew_SplineBlueprint.landingPath[1].y;
        landingCP1.localPosition = t1landingVector;
        
        moveInstance.BuildedSpline.Refresh();
    }
    
    /// <summary>
    /// Moves ingredient from flaskPosition to storePosition using the flask-restore blueprint, with
    /// the same waiting rule as BrewIngredient.
    /// </summary>
    public IEnumerator RestoreIngredient(Vector3 flaskPosition, Vector3 storePosition, RectTransform ingredient, System.Action doneCallback = null)
    {
        var stockMovement = ReadyMovementInstance();
        
        if (!stockMovement.Initialized)
        {
            yield return StartCoroutine(stockMovement.Init(splineInstanceRef, context));
            stockMovement.spline.SplineEndReached += (s) => onControllerReachedSplineEnd(s, stockMovement);
        }
        else
        {
            stockMovement.spline.buildedSpline.gameObject.SetActive(true);
        }
        
        stockMovement.spline.ControllerContent = ingredient;
        stockMovement.splineStart = flaskPosition;
        stockMovement.splineEnd = storePosition;
        
        buildRestoreMovementSpline(stockMovement);
        
        stockMovement.BuildedSpline.Refresh();
        
        stockMovement.IngredientController.AbsolutePosition = 0;
        stockMovement.IngredientController.InitialPosition = 0;
        stockMovement.spline.ingredientController.Prepare();
        
        stockMovement.doneCallback = null;
        stockMovement.doneCallback = doneCallback;
        
        yield return null;
        
        var anima = stockMovement.IngredientController.GetComponentInChildren<Animator>();
        if (anima != null)
        {
            anima.SetTrigger("drag");
        }
        
        if (doneCallback == null)
        {
            bool done = false;
            doneCallback = () => done = true;
            stockMovement.doneCallback = doneCallback;
            
            stockMovement.IngredientController.Play();
            while (!done)
            {
                yield return null;
            }
        }
        else
        {
            stockMovement.IngredientController.Play();
        }
    }
    
    /// <summary>
    /// Uses the same six-point layout as buildStoreMovementSpline, read from
    /// flaskRestore_SplineBlueprint.
    /// </summary>
    private void buildRestoreMovementSpline(MovementInstance moveInstance)
    {
        if (flaskRestore_SplineBlueprint == null)
        {
            SetDefaultSplineBlueprint_FLASK_RESTORE();
        }
        
        moveInstance.BuildedSpline.Clear();
        moveInstance.BuildedSpline.Add().position = moveInstance.splineStart;
        
        var t0takeOffVector = moveInstance.BuildedSpline.ControlPoints[0].localPosition;
        t0takeOffVector.x += flaskRestore_SplineBlueprint.takeOffPath[0].x;
        t0takeOffVector.y += flaskRestore_SplineBlueprint.takeOffPath[0].y;
        moveInstance.BuildedSpline.InsertAfter(null).localPosition = t0takeOffVector;
        
        var t1takeOffVector = moveInstance.BuildedSpline.ControlPoints[0].localPosition;
        t1takeOffVector.x += flaskRestore_SplineBlueprint.takeOffPath[1].x;
        t1takeOffVector.y += flaskRestore_SplineBlueprint.takeOffPath[1].y;
        moveInstance.BuildedSpline.InsertAfter(null).localPosition = t1takeOffVector;

        var normal = (moveInstance.splineStart - moveInstance.splineEnd).normalized;
        
        var splineEndCP = moveInstance.BuildedSpline.Add();
        splineEndCP.position = moveInstance.splineEnd;
        
        var t0landingVector = splineEndCP.localPosition;
        var landingCP0 = moveInstance.BuildedSpline.InsertBefore(splineEndCP);        
        t0landingVector.x += flaskRestore_SplineBlueprint.landingPath[0].x;
        t0landingVector.y += flaskRestore_SplineBlueprint.landingPath[0].y;
        landingCP0.localPosition = t0landingVector;
        
        
        var t1landingVector = splineEndCP.localPosition;
        var landingCP1 = moveInstance.BuildedSpline.InsertBefore(landingCP0);        
        t1landingVector.x += flaskRestore_SplineBlueprint.landingPath[1].x;
        t1landingVector.y += flaskRestore_SplineBlueprint.landingPath[1].y;
        landingCP1.localPosition = t1landingVector;
        
        moveInstance.BuildedSpline.Refresh();
    }
    
    /// <summary>
    /// Moves content from aPos to bPos along a three-point spline built without any blueprint, and
    /// sets no drag trigger.
    /// </summary>
    public IEnumerator SSpline(Vector3 aPos, Vector3 bPos, RectTransform content, System.Action doneCallback = null)
    {
        var abMovement = ReadyMovementInstance();
        
        if (!abMovement.Initialized)
        {
            yield return StartCoroutine(abMovement.Init(splineInstanceRef, context));
            abMovement.spline.SplineEndReached += (s) => onControllerReachedSplineEnd(s, abMovement);
        }
        else
        {
            abMovement.spline.buildedSpline.gameObject.SetActive(true);
        }
        
        // Hands over the content together with its current local scale.
        abMovement.spline.UpdateControllerContent(content, content.localScale);
        abMovement.splineStart = aPos;
        abMovement.splineEnd = bPos;
        
        buildSSpline(abMovement);
        
        abMovement.BuildedSpline.Refresh();
        
        abMovement.IngredientController.AbsolutePosition = 0;
        abMovement.IngredientController.InitialPosition = 0;
        abMovement.spline.ingredientController.Prepare();
        
        abMovement.doneCallback = null;
        abMovement.doneCallback = doneCallback;
        
        yield return null;
        
        // Only when waiting is the content set to bPos, one frame after the end handler has run.
        // With a callback, the content is not moved to bPos here.
        if (doneCallback == null)
        {
            bool done = false;
            doneCallback = () => done = true;
            abMovement.doneCallback = doneCallback;
            
            abMovement.IngredientController.Play();
            while (!done)
            {
                yield return null;
            }
            
            yield return null;
            content.position = bPos;
        }
        else
        {
            abMovement.IngredientController.Play();
        }
    }
    
    /// <summary>
    /// Places three points by world position: the start, the midpoint and the end. For example,
    /// (0,0,0) and (4,2,0) give a middle point at (2,1,0).
    /// </summary>
    private void buildSSpline(MovementInstance moveInstance)
    {
        moveInstance.BuildedSpline.Clear();
        moveInstance.BuildedSpline.Add().position = moveInstance.splineStart;
        
        var middlePosition = (moveInstance.splineStart + moveInstance.splineEnd) / 2;
        moveInstance.BuildedSpline.Add().position = middlePosition;
        
        moveInstance.BuildedSpline.Add().position = moveInstance.splineEnd;

        moveInstance.BuildedSpline.Refresh();
    }

    /// <summary>
    /// This is the end handler for every pooled instance. The controller is stopped before its
    /// content is taken, and the spline is hidden before the callback runs. The instance goes back
    /// to the exhausted pool only after the callback, so a movement started inside the callback
    /// gets a different instance.
    /// </summary>
    private void onControllerReachedSplineEnd(IngredientSplineInstance sInst, MovementInstance mInst)
    {
        sInst.ingredientController.Stop();
        
        // The retained content is reparented to context at unit scale, and its GameObject is
        // destroyed two seconds later.
        var retainedController = sInst.RetainAndCleanControllerContent();
        retainedController.SetParent(this.context);
        retainedController.localScale = Vector3.one;
        
        Destroy(retainedController.gameObject, 2);
        
        sInst.buildedSpline.gameObject.SetActive(false);
        
        if (mInst.doneCallback != null)
        {
            mInst.doneCallback();
        }
        
        // The Contains check stops a repeated end event from adding the same instance to the
        // exhausted pool twice.
        if (activeSplinesPool.Contains(mInst))
        {
            activeSplinesPool.Remove(mInst);
            exhaustedSplinesPool.Add(mInst);
        }
    }
    
    /// <summary>
    /// Context menu entries let the defaults be applied from the inspector. Each one replaces the
    /// blueprint with a new object rather than editing the existing one.
    /// </summary>
    [ContextMenu("DEV_SetDefaultSplineBlueprint_STORE")]
    public void SetDefaultSplineBlueprint_STORE()
    {
        store_SplineBlueprint = new SplineBlueprint();
        
        // Take-off points go right of and below the start, and landing points lie left of and
        // above the end, in local units.
        store_SplineBlueprint.SetTakeOffPath(
                    new Vector2(100, -250),
                    new Vector2(350, -250));
        
        store_SplineBlueprint.SetLandingPath(
                    new Vector2(-100, 250),
                    new Vector2(-350, 250));
    }
    
    [ContextMenu("DEV_SetDefaultSplineBlueprint_BREW")]
    public void SetDefaultSplineBlueprint_BREW()
    {
        brew_SplineBlueprint = new SplineBlueprint();
        
        // Take-off points go left of and above the start, and both landing points sit straight
        // above the end, at 150 and 450.
        brew_SplineBlueprint.SetTakeOffPath(
                    new Vector2(-100, 250),
                    new Vector2(-350, 250));
        
        brew_SplineBlueprint.SetLandingPath(
                    new Vector2(0, 150),
                    new Vector2(0, 450));
    }
    
    [ContextMenu("DEV_SetDefaultSplineBlueprint_FLASK_BREW")]
    public void SetDefaultSplineBlueprint_FLASK_BREW()
    {
        flaskBrew_SplineBlueprint = new SplineBlueprint();
        
        // Take-off points go straight up 250, with the second also 100 to the right; landing
        // points match the brew defaults.
        flaskBrew_SplineBlueprint.SetTakeOffPath(
                    new Vector2(0, 250),
                    new Vector2(100, 250));
        
        flaskBrew_SplineBlueprint.SetLandingPath(
                    new Vector2(0, 150),
                    new Vector2(0, 450));
    }
    
    [ContextMenu("DEV_SetDefaultSplineBlueprint_FLASK_RESTORE")]
    public void SetDefaultSplineBlueprint_FLASK_RESTORE()
    {
        flaskRestore_SplineBlueprint = new SplineBlueprint();
        
        // Take-off points sit far above the start, and landing points lie up and to the left of
        // the end.
        flaskRestore_SplineBlueprint.SetTakeOffPath(
                    new Vector2(0, 750),
                    new Vector2(400, 850));
        
        flaskRestore_SplineBlueprint.SetLandingPath(
                    new Vector2(-200, 200),
                    new Vector2(-500, 400));
    }
    
    /// <summary>
    /// Resets all four blueprints to their defaults in one call.
    /// </summary>
    [ContextMenu("DEV_SetAllDefaultBlueprints")]
    public void SetAllDefaultBlueprints()
    {
        SetDefaultSplineBlueprint_STORE();
        SetDefaultSplineBlueprint_BREW();
        SetDefaultSplineBlueprint_FLASK_BREW();
        SetDefaultSplineBlueprint_FLASK_RESTORE();
    }
    
    
}

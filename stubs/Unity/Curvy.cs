// Stands in for the Curvy spline plug-in (FluffyUnderware.Curvy): a spline is the polyline through
// its control points, which are the child GameObjects carrying a CurvySplineSegment, in sibling
// order. Positions are read live, so nothing has to be rebuilt; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    public class CurvySpline : MonoBehaviour
    {
        [SerializeField] bool m_UsePooling = true;

        /// <summary>Becomes true at the spline's Start, one frame after it is created, as Curvy's own.</summary>
        [field: NonSerialized]
        public bool IsInitialized { get; private set; }

        /// <summary>Kept for the game; control points are never pooled here.</summary>
        public bool UsePooling { get { return m_UsePooling; } set { m_UsePooling = value; } }

        public IList<CurvySplineSegment> ControlPoints
        {
            get
            {
                var list = new List<CurvySplineSegment>();
                for (int i = 0; i < transform.childCount; i++)
                {
                    var cp = transform.GetChild(i).GetComponent<CurvySplineSegment>();
                    if (cp != null)
                    {
                        list.Add(cp);
                    }
                }
                return list.AsReadOnly();
            }
        }

        public int ControlPointCount => ControlPoints.Count;

        /// <summary>Length of the polyline through the control points, in world units.</summary>
        public float Length
        {
            get
            {
                var cps = ControlPoints;
                float length = 0;
                for (int i = 1; i < cps.Count; i++)
                {
                    length += Vector3.Distance(cps[i - 1].position, cps[i].position);
                }
                return length;
            }
        }

        protected virtual void Start()
        {
            IsInitialized = true;
        }

        /// <summary>Removes every control point at once.</summary>
        public void Clear()
        {
            foreach (var cp in ControlPoints)
            {
                cp.transform.SetParent(null);
                Destroy(cp.gameObject);
            }
        }

        /// <summary>Appends a control point at the spline's origin.</summary>
        public CurvySplineSegment Add()
        {
            return insertAt(transform.childCount);
        }

        /// <summary>Inserts after the given point; with null, after the first point (at index 1).</summary>
        public CurvySplineSegment InsertAfter(CurvySplineSegment controlPoint)
        {
            controlPoint = controlPoint ?? firstControlPoint();
            return controlPoint == null ? Add() : insertAt(childIndex(controlPoint) + 1);
        }

        /// <summary>Inserts before the given point; with null, before the first point.</summary>
        public CurvySplineSegment InsertBefore(CurvySplineSegment controlPoint)
        {
            controlPoint = controlPoint ?? firstControlPoint();
            return insertAt(controlPoint == null ? transform.childCount : childIndex(controlPoint));
        }

        /// <summary>Positions are read live, so there is nothing to rebuild.</summary>
        public void Refresh()
        {
        }

        /// <summary>World position at tf in 0..1 along the length.</summary>
        public Vector3 Interpolate(float tf)
        {
            return InterpolateByDistance(tf * Length);
        }

        /// <summary>World position at the given distance from the first point, clamped to the spline.</summary>
        public Vector3 InterpolateByDistance(float distance)
        {
            var cps = ControlPoints;
            if (cps.Count == 0)
            {
                return transform.position;
            }
            for (int i = 1; i < cps.Count; i++)
            {
                float segment = Vector3.Distance(cps[i - 1].position, cps[i].position);
                if (distance <= segment && segment > 0)
                {
                    return Vector3.Lerp(cps[i - 1].position, cps[i].position, Mathf.Max(0, distance) / segment);
                }
                distance -= segment;
            }
            return cps[cps.Count - 1].position;
        }

        CurvySplineSegment firstControlPoint()
        {
            var cps = ControlPoints;
            return cps.Count > 0 ? cps[0] : null;
        }

        int childIndex(CurvySplineSegment controlPoint)
        {
            int i = 0;
            while (i < transform.childCount && transform.GetChild(i) != controlPoint.transform)
            {
                i++;
            }
            return i;
        }

        CurvySplineSegment insertAt(int siblingIndex)
        {
            var go = new GameObject("CP");
            go.transform.SetParent(transform, false);
            go.transform.SetSiblingIndex(siblingIndex);
            return go.AddComponent<CurvySplineSegment>();
        }
    }

    /// <summary>A spline on a UI canvas.</summary>
    public class CurvyUISpline : CurvySpline
    {
    }

    /// <summary>A control point: its positions are its transform's.</summary>
    public class CurvySplineSegment : MonoBehaviour
    {
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        public Vector3 localPosition { get { return transform.localPosition; } set { transform.localPosition = value; } }
    }

    /// <summary>Curvy's scene-wide manager; the game only looks it up and destroys it.</summary>
    public class CurvyGlobalManager : MonoBehaviour
    {
    }
}

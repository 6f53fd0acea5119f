// Stands in for the Curvy spline plug-in's controllers (FluffyUnderware.Curvy): a controller moves
// its own GameObject along a spline by Speed * Time.deltaTime each Update of the player loop and
// raises its events when it passes a control point and when it reaches the end.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace FluffyUnderware.Curvy
{
    /// <summary>
    /// Each Update of a Playing controller passes its old position and a new one (old plus Speed *
    /// Time.deltaTime, capped at Length) to Advance. SplineController's Advance stores the new
    /// position and moves the GameObject that far along the polyline. It raises
    /// OnControlPointReached for each point whose summed distance from the first point lies in
    /// (old, new]. It raises OnEndReached when the end is met, and stops the controller if
    /// SingleShot is set. Only Play from Stopped clears the end flag, so resuming from Pause does
    /// not raise the end event again.
    /// </summary>
    public class CurvySplineMoveEventArgs : EventArgs
    {
        public CurvySplineMoveEventArgs(CurvyController sender, CurvySpline spline, CurvySplineSegment controlPoint)
        {
            Sender = sender;
            Spline = spline;
            ControlPoint = controlPoint;
        }

        public CurvyController Sender { get; }
        public CurvySpline Spline { get; }
        public CurvySplineSegment ControlPoint { get; }
    }

    [Serializable]
    public class CurvySplineMoveEvent : UnityEvent<CurvySplineMoveEventArgs>
    {
    }

    public enum CurvyControllerState
    {
        Stopped,
        Playing,
        Paused
    }

    /// <summary>
    /// Play state and position of a controller. Positions (AbsolutePosition, InitialPosition) are
    /// distances from the start; Speed is in distance per second.
    /// </summary>
    public abstract class CurvyController : MonoBehaviour
    {
        [SerializeField] float m_Speed;
        [SerializeField] float m_InitialPosition;
        [SerializeField] bool m_ResetOnStop;
        [SerializeField] bool m_SingleShot;

        [NonSerialized] float position;
        [NonSerialized] CurvyControllerState state = CurvyControllerState.Stopped;

        public float Speed { get { return m_Speed; } set { m_Speed = value; } }

        public float InitialPosition { get { return m_InitialPosition; } set { m_InitialPosition = value; } }

        /// <summary>Stop puts the controller back at InitialPosition.</summary>
        public bool ResetOnStop { get { return m_ResetOnStop; } set { m_ResetOnStop = value; } }

        /// <summary>Reaching the end stops the controller.</summary>
        public bool SingleShot { get { return m_SingleShot; } set { m_SingleShot = value; } }

        public float AbsolutePosition
        {
            get { return position; }
            set
            {
                position = Mathf.Clamp(value, 0, Length);
                Apply();
            }
        }

        public float RelativePosition { get { return Length > 0 ? position / Length : 0; } set { AbsolutePosition = value * Length; } }

        public CurvyControllerState PlayState => state;

        public bool IsPlaying => state == CurvyControllerState.Playing;

        public abstract float Length { get; }

        /// <summary>Puts the controller at InitialPosition.</summary>
        public void Prepare()
        {
            AbsolutePosition = InitialPosition;
        }

        public void Play()
        {
            if (state == CurvyControllerState.Stopped)
            {
                OnPlayFromStop();
            }
            state = CurvyControllerState.Playing;
        }

        public void Pause()
        {
            if (state == CurvyControllerState.Playing)
            {
                state = CurvyControllerState.Paused;
            }
        }

        public void Stop()
        {
            state = CurvyControllerState.Stopped;
            if (ResetOnStop)
            {
                AbsolutePosition = InitialPosition;
            }
        }

        protected virtual void Update()
        {
            if (IsPlaying)
            {
                Advance(position, Mathf.Min(position + Speed * Time.deltaTime, Length));
            }
        }

        protected void SetPosition(float value)
        {
            position = value;
            Apply();
        }

        /// <summary>Moves the GameObject to the current position.</summary>
        protected abstract void Apply();

        /// <summary>One frame's move from one position to the next.</summary>
        protected abstract void Advance(float from, float to);

        protected virtual void OnPlayFromStop()
        {
        }
    }
}

namespace FluffyUnderware.Curvy.Controllers
{
    /// <summary>Moves along <see cref="Spline"/>; the end event is raised once per play.</summary>
    public class SplineController : CurvyController
    {
        [SerializeField] CurvySpline m_Spline;
        [SerializeField] CurvySplineMoveEvent m_OnControlPointReached = new CurvySplineMoveEvent();
        [SerializeField] CurvySplineMoveEvent m_OnEndReached = new CurvySplineMoveEvent();

        [NonSerialized] bool endReached;

        public CurvySpline Spline { get { return m_Spline; } set { m_Spline = value; } }

        public CurvySplineMoveEvent OnControlPointReached { get { return m_OnControlPointReached; } set { m_OnControlPointReached = value; } }

        public CurvySplineMoveEvent OnEndReached { get { return m_OnEndReached; } set { m_OnEndReached = value; } }

        public override float Length => Spline != null ? Spline.Length : 0;

        protected override void Apply()
        {
            if (Spline != null && Spline.ControlPointCount > 0)
            {
                transform.position = Spline.InterpolateByDistance(AbsolutePosition);
            }
        }

        protected override void OnPlayFromStop()
        {
            endReached = false;
        }

        protected override void Advance(float from, float to)
        {
            if (Spline == null || Spline.ControlPointCount == 0)
            {
                return;
            }
            SetPosition(to);
            var cps = Spline.ControlPoints;
            float d = 0;
            for (int i = 1; i < cps.Count; i++)
            {
                d += Vector3.Distance(cps[i - 1].position, cps[i].position);
                if (d > from && d <= to)
                {
                    OnControlPointReached.Invoke(new CurvySplineMoveEventArgs(this, Spline, cps[i]));
                }
            }
            if (to >= Length && !endReached)
            {
                endReached = true;
                OnEndReached.Invoke(new CurvySplineMoveEventArgs(this, Spline, cps[cps.Count - 1]));
                if (SingleShot)
                {
                    Stop();
                }
            }
        }
    }
}

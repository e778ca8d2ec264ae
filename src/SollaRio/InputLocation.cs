using System;
using UnityEngine;

namespace SollaRio
{
    public enum InputState
    {
        Pressed,
        Moved,
        Holding,
        Released
    }

    /// <summary>
    /// One tracked pointer in normalised screen coordinates (0..1, origin bottom left). A new
    /// location starts Pressed; every setting of InputState raises InputLocationStateChanged, also
    /// to the state it already has (each move sets Moved again).
    /// </summary>
    public class InputLocation
    {
        private Vector3 mLocation;
        private Vector3 mLastLocation;
        private Vector3 mStartLocation;
        private float mStartTime;
        private InputState mInputState;

        public event EventHandler<InputLocationStateChangedEventArgs> InputLocationStateChanged;

        public InputLocation(Vector3 location, float msec)
        {
            mLocation = location;
            mLastLocation = location;
            mStartLocation = location;
            mStartTime = msec;
            mInputState = InputState.Pressed;
        }

        /// <summary>
        /// Setting it keeps the previous value in LastLocation.
        /// </summary>
        public Vector3 Location
        {
            get { return mLocation; }
            set
            {
                mLastLocation = mLocation;
                mLocation = value;
            }
        }

        public Vector3 LastLocation
        {
            get { return mLastLocation; }
        }

        public Vector3 StartLocation
        {
            get { return mStartLocation; }
        }

        /// <summary>
        /// The input clock's time when the location was created.
        /// </summary>
        public float StartTime
        {
            get { return mStartTime; }
        }

        public InputState InputState
        {
            get { return mInputState; }
            set
            {
                InputState oldState = mInputState;
                mInputState = value;
                RaiseInputLocationStateChanged(new InputLocationStateChangedEventArgs(value, oldState));
            }
        }

        public bool Attached { get; set; }

        protected virtual void RaiseInputLocationStateChanged(InputLocationStateChangedEventArgs e)
        {
            if (InputLocationStateChanged != null)
                InputLocationStateChanged(this, e);
        }
    }

    public class MouseInputLocation : InputLocation
    {
        public MouseInputLocation(Vector3 location, float msec)
            : base(location, msec)
        {
        }
    }

    public class TouchInputLocation : InputLocation
    {
        /// <summary>
        /// The fingerId of the touch that created the location.
        /// </summary>
        public int mTouchID;

        public TouchInputLocation(Vector3 location, float msec, Touch touch)
            : base(location, msec)
        {
            mTouchID = touch.fingerId;
        }
    }
}

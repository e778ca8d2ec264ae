/*
 * Defines the argument types passed with input, mouse, keyboard and screen-transition events, plus
 * a generic carrier for a single value of any type. Each type fixes its values at construction
 * behind private setters.
 */
using System;
using UnityEngine;

namespace SollaRio
{
    public class EventArgs<T> : EventArgs
    {
        #region Private Fields

        private T m_Value = default(T);

        #endregion

        #region Constructors

        /// <summary>
        /// The parameterless form leaves Value at default(T), such as null for reference types or 0
        /// for numbers.
        /// </summary>
        public EventArgs()
            : base() { }

        public EventArgs(T value)
            : this()
        {
            Value = value;
        }

        #endregion

        #region Public Properties

        public T Value
        {
            get { return m_Value; }
            // With a private setter, Value can only be given through the constructor, so the
            // stored value or reference stays fixed once the object is built.
            private set { m_Value = value; }
        }

        #endregion
    }

    public class InputLocationStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Both states are stored so a handler can react to the specific change rather than only to
        /// the current state.
        /// </summary>
        public InputLocationStateChangedEventArgs(InputState newState, InputState oldState)
        {
            NewState = newState;
            OldState = oldState;
        }

        public InputState NewState { get; private set; }

        public InputState OldState { get; private set; }
    }

    /// <summary>
    /// Phases of the screen fade: FadeToBlack, then BeforeBlack for at least one frame, Black,
    /// FadeToTransparent and back to Transparent.
    /// </summary>
    public enum TransitionState
    {
        Transparent,
        FadeToBlack,
        BeforeBlack,
        Black,
        FadeToTransparent
    }

    public class TransitionStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The new state comes first and the old state second; swapping them at a call site still
        /// compiles.
        /// </summary>
        public TransitionStateChangedEventArgs(TransitionState newState, TransitionState oldState)
        {
            NewState = newState;
            OldState = oldState;
        }

        public TransitionState NewState { get; private set; }

        public TransitionState OldState { get; private set; }
    }

    public class MouseClickedEventArgs : EventArgs
    {
        /// <summary>
        /// mousePos is in normalised screen coordinates.
        /// </summary>
        public MouseClickedEventArgs(KeyCode button, Vector3 mousePos)
        {
            Button = button;
            MousePos = mousePos;
        }

        /// <summary>
        /// Mouse buttons use the same KeyCode enumeration as keyboard keys.
        /// </summary>
        public KeyCode Button { get; private set; }

        public Vector3 MousePos { get; private set; }
    }

    public class MouseChangedEventArgs : EventArgs
    {
        public MouseChangedEventArgs(KeyCode button, bool down)
        {
            Button = button;
            Down = down;
        }

        public KeyCode Button { get; private set; }

        public bool Down { get; private set; }
    }

    public class KeyboardEventArgs : EventArgs
    {
        public KeyboardEventArgs(KeyCode key, bool down)
        {
            Key = key;
            Down = down;
        }

        public KeyCode Key { get; private set; }

        /// <summary>
        /// True for the press, false for the release.
        /// </summary>
        public bool Down { get; private set; }
    }
}

using System;

namespace SollaRio
{
    /// <summary>
    /// Event payload carrying one value. The value can only be set through the constructor; the
    /// parameterless constructor leaves it as default(T).
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        #region Private Fields

        private T m_Value = default(T);

        #endregion

        #region Constructors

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
            private set { m_Value = value; }
        }

        #endregion
    }
}

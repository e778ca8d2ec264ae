using UnityEngine;

namespace Discovery
{
    /// <summary>
    /// An object kept in a CachedInstanceManager pool: Get sets Active to true and then calls
    /// Reset, Free sets Active to false.
    /// </summary>
    public interface ICachedInstance
    {
        /// <summary>
        /// The scene object of the instance, or null if it has none; the pool parents it under its
        /// own GameObject.
        /// </summary>
        GameObject GO { get; }

        bool Active { get; set; }

        void Reset();
    }
}

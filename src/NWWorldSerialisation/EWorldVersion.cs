namespace NWWorldSerialisation
{
    /// <summary>
    /// Format version of a world shared through the world browser; WorldBrowser shows Release as
    /// 1.4.0.0 and Telrolia as 1.5.0.0.
    /// </summary>
    public enum EWorldVersion
    {
        Release = 0,
        Telrolia = 1
    }
}

namespace NWWorldSerialisation
{
    /// <summary>
    /// Visibility of a shared world. WorldBrowser toggles the value between 0 (private) and 1.
    /// </summary>
    public enum EWorldVisibility
    {
        PUBLIC = 1
    }
}

namespace SoldeNix.ServiceLocator
{
    /// <summary>
    /// How far a service has come in starting. The first value is the default, so a service reads
    /// NotInitialized until its Initialize has ended.
    /// </summary>
    public enum ServiceInitializationStatus
    {
        NotInitialized,
        Ready,
        Failed
    }
}

namespace MAMPLib.Utility
{
    /// <summary>
    /// The state of the machine's cloud licence.
    /// </summary>
    public enum ZendUnitTestTypes
    {
        TrialAvailable,
        Registered,
        TrialActive,
        Expired
    }
}

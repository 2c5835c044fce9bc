namespace COREModule
{
    /// <summary>
    /// Result codes of the core module's calls; positive means success.
    /// </summary>
    public enum EM_COREMODULE_RESULT
    {
        USER_CANCELLED = -2,
        FAILED = -1,
        OK = 1,
    }
}

namespace WebCommu
{
    /// <summary>
    /// Platform codes of the resource server's info query and file addresses.
    /// </summary>
    public enum WebPlatType
    {
        DESKTOP = 0,
        ANDROID = 1,
        IOS = 2,
    }
}

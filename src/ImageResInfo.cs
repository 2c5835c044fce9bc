namespace ResourceManager
{
    /// <summary>
    /// A image's local info.
    /// </summary>
    public class ImageResInfo : ResourceInfo
    {
    }
}

namespace ResourceManager
{
    /// <summary>
    /// A video's local info.
    /// </summary>
    public class VideoAssetFileInfo : ResourceInfo
    {
    }
}

namespace ResourceManager
{
    /// <summary>
    /// A dataset's local info.
    /// </summary>
    public class DatasetInfo : ResourceInfo
    {
    }
}

namespace ResourceManager
{
    /// <summary>
    /// A task for an id the server did not list: calls back a failure at once, with no web call.
    /// </summary>
    public class ErrorDownloadTask : ResourceDownloadTask
    {
        public ErrorDownloadTask(string id) : base(id)
        {
        }
    }
}

namespace ResourceManager
{
    /// <summary>
    /// Kinds of resource; the server's m_Type holds one of these values.
    /// </summary>
    public enum ResourceType
    {
        TARGET,
        DATASET,
        MODEL,
        VIDEO,
        IMAGE,
    }
}

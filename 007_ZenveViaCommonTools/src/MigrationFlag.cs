namespace ZenveVia.Common.Tools
{
    /// <summary>
    /// The migration state kept in the product's registry key.
    /// </summary>
    public enum MigrationFlag
    {
        None
    }
}

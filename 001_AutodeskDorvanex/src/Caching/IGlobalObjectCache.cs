namespace Autodesk.Dorvanex.Caching
{
    /// <summary>
    /// A cache shared by the whole process; the same members as <see cref="IObjectCache"/>.
    /// </summary>
    public interface IGlobalObjectCache : IObjectCache
    {
    }
}

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// No credentials.
    /// </summary>
    public class NullCredentials : IWebServiceCredentials
    {
        /// <summary>
        /// This returns a new object on every call, with null keys and token.
        /// </summary>
        public FixedCredentials GetFixedCredentials() => new FixedCredentials(null, null, null);
    }
}

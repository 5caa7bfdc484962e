namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// The credentials a web-service client signs its requests with.
    /// </summary>
    public interface IWebServiceCredentials
    {
        FixedCredentials GetFixedCredentials();
    }
}

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// A key pair and a token, as they stand at one moment.
    /// </summary>
    public class FixedCredentials
    {
        public FixedCredentials(string accessKey, string secretKey, string token)
        {
            AccessKey = accessKey;
            SecretKey = secretKey;
            Token = token;
        }

        public string AccessKey { get; }
        public string SecretKey { get; }
        public string Token { get; }
    }
}

using CSharpFunctionalExtensions;

namespace ZenveVia.Common.Tools
{
    /// <summary>
    /// Contract for registering an executable with the firewall under a given name.
    /// </summary>
    public interface IFirewallService
    {
        /// <summary>
        /// Adds the application.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="exePath">The exe path.</param>
        Result AddApplication(string name, string exePath);
    }
}

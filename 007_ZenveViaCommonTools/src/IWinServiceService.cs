using CSharpFunctionalExtensions;
using System.ServiceProcess;

namespace ZenveVia.Common.Tools
{
    /// <summary>
    /// The service to manage Windows Services.
    /// </summary>
    public interface IWinServiceService
    {
        /// <summary>
        /// Checks if the service is running.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        Result<bool> IsRunning(string serviceName);

        /// <summary>
        /// Checks if the service is installed.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        Result<bool> IsInstalled(string serviceName);

        /// <summary>
        /// Creates the service Windows service controller.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        Result<ServiceController> CreateServiceController(string serviceName);

        /// <summary>
        /// Starts the specified service Windows controller.
        /// </summary>
        /// <param name="serviceController">The service controller.</param>
        /// <param name="timeout">The timeout.</param>
        Result StartService(ServiceController serviceController, System.TimeSpan timeout);

        /// <summary>
        /// Stops the specified service Windows controller.
        /// </summary>
        /// <param name="serviceController">The service controller.</param>
        /// <param name="timeout">The timeout.</param>
        Result StopService(ServiceController serviceController, System.TimeSpan timeout);

        /// <summary>
        /// Restarts the specified service Windows controller.
        /// </summary>
        /// <param name="serviceController">The service controller.</param>
        /// <param name="timeout">The timeout.</param>
        Result RestartService(ServiceController serviceController, System.TimeSpan timeout);
    }
}

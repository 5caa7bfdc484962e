/*
 * Wraps Windows service queries and control in Result values. Lookups run inside Result.Try with
 * an error handler from ResultExt.LogWarning, labelled with the method name, so an exception
 * becomes a failure. Start, stop and restart defer to ServicesUtils.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using CSharpFunctionalExtensions;

namespace ZenveVia.Common.Tools
{
    public class WinServiceService : IWinServiceService
    {
        public Result<ServiceController> CreateServiceController(string serviceName)
        {
            return Result.Try(() => new ServiceController(serviceName), ResultExt.LogWarning("WinServiceService.CreateServiceController"));
        }

        public Result<bool> IsRunning(string serviceName)
        {
            return Result.Try(() =>
            {
                // The controller is disposed after its status is read. Reading Status for a
                // service that does not exist throws, which becomes a failure.
                using (var sc = new ServiceController(serviceName))
                {
                    return sc.Status == ServiceControllerStatus.Running;
                }
            }, ResultExt.LogWarning("WinServiceService.IsRunning"));
        }

        public Result<bool> IsInstalled(string serviceName)
        {
            // Every controller returned by GetServices is disposed while counting, and names match
            // regardless of case.
            return Result.Try(() => ServiceController.GetServices().Count(serviceController =>
            {
                var found = string.Equals(serviceController.ServiceName, serviceName,
                    StringComparison.CurrentCultureIgnoreCase);
                serviceController.Dispose();
                return found;
            }) > 0, ResultExt.LogWarning("WinServiceService.IsInstalled"));
        }

        public Result StartService(ServiceController serviceController, TimeSpan timeout)
        {
            return ServicesUtils.TryStart(serviceController, timeout);
        }

        public Result StopService(ServiceController serviceController, TimeSpan timeout)
        {
            return ServicesUtils.TryStop(serviceController, timeout);
        }

        public Result RestartService(ServiceController serviceController, TimeSpan timeout)
        {
            // Start is attempted only if the stop succeeded, and each step gets the full timeout.
            return ServicesUtils.TryStop(serviceController, timeout)
                .Bind(() => ServicesUtils.TryStart(serviceController, timeout));
        }
    }
}

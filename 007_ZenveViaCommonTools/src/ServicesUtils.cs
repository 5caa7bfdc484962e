using System;
using System.ServiceProcess;
using CSharpFunctionalExtensions;

namespace ZenveVia.Common.Tools
{
    public static class ServicesUtils
    {
        /// <summary>
        /// Starts the service unless it runs, and waits for it to run within the timeout.
        /// </summary>
        public static Result TryStart(ServiceController serviceController, TimeSpan timeout) =>
            Result.Try(() =>
            {
                serviceController.Refresh();
                if (serviceController.Status != ServiceControllerStatus.Running)
                {
                    serviceController.Start();
                    serviceController.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }
            }, ResultExt.LogWarning("ServicesUtils.TryStart"));

        /// <summary>
        /// Stops the service unless it is stopped, and waits for it to stop within the timeout.
        /// </summary>
        public static Result TryStop(ServiceController serviceController, TimeSpan timeout) =>
            Result.Try(() =>
            {
                serviceController.Refresh();
                if (serviceController.Status != ServiceControllerStatus.Stopped)
                {
                    serviceController.Stop();
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }
            }, ResultExt.LogWarning("ServicesUtils.TryStop"));
    }
}

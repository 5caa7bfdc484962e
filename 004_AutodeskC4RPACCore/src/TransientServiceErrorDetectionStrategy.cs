using System;
using System.ServiceModel;
using Microsoft.Practices.TransientFaultHandling;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Transient error detection strategy for Service errors
    /// </summary>
    public class TransientServiceErrorDetectionStrategy : ITransientErrorDetectionStrategy
    {
        /// <summary>
        /// Returns if an error is transient.
        /// </summary>
        /// <param name="ex">exception</param>
        /// <returns>True if transient</returns>
        public bool IsTransient(Exception ex)
        {
            // FaultException derives from CommunicationException, so it must be excluded
            // explicitly. Service faults are never retried, and neither is anything outside
            // CommunicationException.
            if ((ex is CommunicationException) && !(ex is FaultException))
                return true;
            return false;
        }
    }
}

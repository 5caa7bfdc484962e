using System;
using System.Collections.Generic;
using Autodesk.Revit.RS.Common.ClientServer.Helper.Configuration;
using Autodesk.Revit.RS.Common.ClientServer.Helper.ModelStorage;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.Settings
{
    /// <summary>
    /// Wrapper for data storage service settings.
    /// </summary>
    public interface IDataStorageServiceSettings
    {       
        /// <summary>
        /// Map of model path to the location of model storage.
        /// </summary>
        IEnumerable<ModelToStorageMapEntryElement> ModelToStorageMapEntries { get; }

        /// <summary>
        /// Expiry for idle read sessions.
        /// </summary>
        TimeSpan GetReadSessionExpireTime();

        /// <summary>
        /// Expiry for idle write sessions.
        /// </summary>
        TimeSpan GetWriteSessionExpireTime();

        /// <summary>
        /// How many times to retry a request blocked by contention.
        /// </summary>
        uint GetRetryCountOnContention();

        /// <summary>
        /// The first delay before a contention retry. Later delays grow up to the maximum below.
        /// </summary>
        uint GetFirstRetryIntervalOnContention();

        /// <summary>
        /// The upper bound on the contention retry delay.
        /// </summary>
        uint GetMaxRetryIntervalOnContention();
    }
}

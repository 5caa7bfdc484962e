using System;

namespace Autodesk.C4R.PAC.Core.Polling
{
    /// <summary>
    /// A model and what its event source knows about it.
    /// </summary>
    public class ModelPollingStatus
    {
        public Guid ModelGuid { get; set; }

        public PollingStatus PollingStatus { get; set; }
    }
}

using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace ZenveVia.Common.Tools.Logging
{
    /// <seealso cref="ZenveVia.Common.Tools.Logging.CustomLogger" />
    class PubnubLogger : CustomLogger
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PubnubLogger"/> class.
        /// </summary>
        public PubnubLogger() : base("Pubnub")
        {
        }
    }
}

using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace ZenveVia.Common.Tools.Logging
{
    /// <seealso cref="ZenveVia.Common.Tools.Logging.CustomLogger" />
    class SquirrelLogger : CustomLogger
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SquirrelLogger"/> class.
        /// </summary>
        public SquirrelLogger() : base("Squirrel")
        {
        }
    }
}

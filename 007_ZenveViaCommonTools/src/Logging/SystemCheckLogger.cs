namespace ZenveVia.Common.Tools.Logging
{
    /// <seealso cref="ZenveVia.Common.Tools.Logging.CustomLogger" />
    public class SystemCheckLogger : CustomLogger
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemCheckLogger"/> class.
        /// </summary>
        public SystemCheckLogger() : base("SystemCheckLogger")
        {
        }
    }
}

/*
 * Writes log messages to standard output at every level, by default in a colour chosen per level.
 * AbstractLog gets no write handler, so output reaches WriteInternal. WriteInternal prints the
 * message and, if an exception is given, its ExceptionRenderer description. When colour is used,
 * it then restores the console colour that was set before the call.
 */
using System.Diagnostics.CodeAnalysis;


using System.Collections.Generic;
using System.Diagnostics;

namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    /// Console logger that writes every level, optionally coloured per level; it passes no write
    /// handler to the base class, so messages go to WriteInternal.
    /// </summary>
    public class ConsoleLog : AbstractLog
	{
        /// <summary>
        /// Colour is on unless the two-argument constructor turns it off.
        /// </summary>
        public ConsoleLog(string name) : this(name, useColor: true)
        { }

        public ConsoleLog(string name, bool useColor) : base(name, writeHandler: null)
        {
            this.useColor = useColor;
        }

        protected override void WriteInternal(LogLevel level, object message, System.Exception e)
        {
            // Falls to the plain branch when colour is off or a level is missing from COLORS, so
            // an unmapped level is still written, just uncoloured.
            if (useColor && COLORS.TryGetValue(level, out var color))
            {
                var old = System.Console.ForegroundColor;
                // The finally restores the previous colour even if a write throws, so later
                // console output is not left in this level's colour.
                try
                {
                    System.Console.ForegroundColor = color;
                    System.Console.Out.WriteLine(message);
                    if (e != null) { System.Console.Out.WriteLine(ExceptionRenderer.DescribeException(e)); }
                }
                finally
                {
                    System.Console.ForegroundColor = old;
                }
            }
            else
            {
                System.Console.Out.WriteLine(message);
                if (e != null) { System.Console.Out.WriteLine(ExceptionRenderer.DescribeException(e)); }
            }
        }

        /// <summary>
        /// Every level reports enabled, so this logger does no level filtering of its own.
        /// </summary>
        public override bool IsDebugEnabled => true;
        public override bool IsInfoEnabled => true;
        public override bool IsWarnEnabled => true;
        public override bool IsErrorEnabled => true;
        public override bool IsFatalEnabled => true;

        private readonly bool useColor;


        /// <summary>
        /// Static, so one map is shared by all instances and is only read after initialisation.
        /// </summary>
        private static readonly Dictionary<LogLevel, System.ConsoleColor> COLORS = new Dictionary<LogLevel, System.ConsoleColor>
        {
            {LogLevel.Fatal, System.ConsoleColor.Magenta },
            {LogLevel.Error, System.ConsoleColor.Red },
            {LogLevel.Warn, System.ConsoleColor.DarkYellow },
            {LogLevel.Info, System.ConsoleColor.Cyan },
            {LogLevel.Debug, System.ConsoleColor.DarkGreen }
        };
    }
}

namespace Autodesk.Revit.Config.Client
{
    /// <summary>
    /// Interface of logger.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Log a message.
        /// </summary>
        /// <param name="message">Message to be logged.</param>
        void LogMessage(string message);
    }
}

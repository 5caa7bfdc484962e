/*
 * Holds a watchdog name, which WatchdogFileUtils uses as the watchdog's file name; the three
 * shared instances name the known watchdogs.
 */
namespace ZenveVia.Common.Tools
{
    public class WatchdogName
    {
        public WatchdogName(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static WatchdogName MainService = new WatchdogName("MainService");
        public static WatchdogName MainServiceUpdater = new WatchdogName("MainServiceUpdater");
        public static WatchdogName LiveServiceHeartbeat = new WatchdogName("LiveServiceHeartbeat");
    }
}

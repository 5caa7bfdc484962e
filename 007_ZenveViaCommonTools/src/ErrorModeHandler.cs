/*
 * Stops Windows from showing critical-error, general-fault and open-file error dialogs for this
 * process, by adding those flags to the current error mode.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenveVia.Common.Tools
{
    public class ErrorModeHandler
    {
        [DllImport("kernel32.dll")]
        private static extern ErrorModes SetErrorMode(ErrorModes uMode);

        [Flags]
        private enum ErrorModes : uint
        {
            SYSTEM_DEFAULT = 0x0,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOOPENFILEERRORBOX = 0x8000,
        }

        public static void DisableApplicationError()
        {
            try
            {
                // The inner call sets the three flags and returns the previous mode. The outer
                // call ORs that previous mode back in, so flags set earlier are kept. Any
                // exception is swallowed.
                SetErrorMode(SetErrorMode(ErrorModes.SEM_FAILCRITICALERRORS | ErrorModes.SEM_NOGPFAULTERRORBOX | ErrorModes.SEM_NOOPENFILEERRORBOX)
                             | ErrorModes.SEM_FAILCRITICALERRORS | ErrorModes.SEM_NOGPFAULTERRORBOX | ErrorModes.SEM_NOOPENFILEERRORBOX);
            }
            catch
            {
            }
        }
    }
}

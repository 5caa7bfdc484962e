/*
 * Detects the running Windows version by calling RtlGetVersion from ntdll into a marshalled
 * structure, then maps the major and minor version and the product type to a release name.
 * GetOperationSystemName builds one line of text with the name, build number, OS bitness and
 * service pack. GetOperationSystemVersion returns the same data as an OsVersion object. Both fill
 * the structure the same way. On any exception, both log it and return a fixed unspecified name or
 * a zero version.
 */
using Serilog;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZenveVia.Common.Tools
{
    public static class EnvironmentUtils
    {
        [DllImport( "ntdll.dll" )]
        private static extern int RtlGetVersion( ref PRTL_OSVERSIONINFOEXW version );

        /// <summary>
        /// The sequential Unicode layout mirrors the native structure, so the fields are filled in
        /// declaration order. szCSDVersion is held inline as a 128-character string.
        /// </summary>
        [StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
        // Unicode - W, Ansi - A
        private struct PRTL_OSVERSIONINFOEXW
        {
            public UInt32 dwOSVersionInfoSize;
            public UInt32 dwMajorVersion;
            public UInt32 dwMinorVersion;
            public UInt32 dwBuildNumber;
            public UInt32 dwPlatformId;
            [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 128 )]
            public string szCSDVersion;
            public ushort wServicePackMajor;
            public ushort wServicePackMinor;
            public ushort wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Product type that GetName treats as a workstation edition. Any other value selects the
        /// server name for the same version pair.
        /// </summary>
        const byte VER_NT_WORKSTATION = 1;
        /// <summary>
        /// Suite-mask bit that is tested only for version 5.2 non-workstation systems.
        /// </summary>
        const ushort VER_SUITE_WH_SERVER = 0x00008000;


        /// <summary>
        /// Returned when detection throws. Its name is the same text that GetOperationSystemName
        /// returns on failure.
        /// </summary>
        private static readonly OsVersion UnspecifiedVersion = new OsVersion(UnspecifiedName, 0, 0, 0);
        private const string UnspecifiedName = "Unspecified OS";

        public class OsVersion
        {
            public OsVersion(string name, uint major, uint minor, uint build)
            {
                Name = name;
                Major = major;
                Minor = minor;
                Build = build;
            }

            public string Name { get; }
            public uint Major { get; }
            public uint Minor { get; }
            public uint Build { get; }
        }

        public static string GetOperationSystemName()
        {
            try
            {
                PRTL_OSVERSIONINFOEXW version = new PRTL_OSVERSIONINFOEXW();
                // The size field must be set before the call, because it tells the native function
                // how large a structure it may fill. Marshal.SizeOf measures the marshalled
                // layout, including the inline string.
                version.dwOSVersionInfoSize = (UInt32)Marshal.SizeOf(version);
                RtlGetVersion(ref version);

                return GetVersionHumanReadable(version);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error detecting OS");
                return UnspecifiedName;
            }
        }

        public static OsVersion GetOperationSystemVersion()
        {
            try
            {
                PRTL_OSVERSIONINFOEXW version = new PRTL_OSVERSIONINFOEXW();
                version.dwOSVersionInfoSize = (UInt32)Marshal.SizeOf(version);
                RtlGetVersion(ref version);

                return GetVersionStructured(version);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error detecting OS");
                return UnspecifiedVersion;
            }
        }

        private static OsVersion GetVersionStructured(PRTL_OSVERSIONINFOEXW version)
        {
            return new OsVersion(
                    GetName(version),
                    version.dwMajorVersion,
                    version.dwMinorVersion,
                    version.dwBuildNumber);
        }

        /// <summary>
        /// For a version 10.0 workstation with build 19045 on a 64-bit OS and an empty
        /// szCSDVersion, this yields "Windows 10 Build 19045 x64".
        /// </summary>
        private static string GetVersionHumanReadable(PRTL_OSVERSIONINFOEXW version)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetName(version));
            sb.Append($" Build {version.dwBuildNumber}");
            sb.Append($" {GetArch()}");
            if (!version.szCSDVersion.IsNullOrWhiteSpace())
                sb.Append($" {version.szCSDVersion}");
            return sb.ToString();
        }

        /// <summary>
        /// Reports the bitness of the operating system, not of the current process.
        /// </summary>
        private static string GetArch()
        {
            if (!Environment.Is64BitOperatingSystem)
                return "x32";
            else
                return "x64";
        }

        /// <summary>
        /// Checks version pairs from newest to oldest, and the first match wins. For 6.2, 6.1, 6.0
        /// and 5.2, the workstation product type separates client names from server names.
        /// </summary>
        private static string GetName(PRTL_OSVERSIONINFOEXW version)
        {
            // Only workstation systems are named for 10.0 and 6.3. A server reporting 10.0 or 6.3
            // falls through to the unspecified text at the end.
            if (version.dwMajorVersion == 10 && version.dwMinorVersion == 0 && version.wProductType == VER_NT_WORKSTATION)
                return "Windows 10";

            if (version.dwMajorVersion == 6 && version.dwMinorVersion == 3 && version.wProductType == VER_NT_WORKSTATION)
                return "Windows 8.1";

            if (version.dwMajorVersion == 6 && version.dwMinorVersion == 2)
            {
                if (version.wProductType == VER_NT_WORKSTATION)
                    return "Windows 8";

                return "Windows Server 2012";
            }

            if (version.dwMajorVersion == 6 && version.dwMinorVersion == 1)
            {
                if (version.wProductType == VER_NT_WORKSTATION)
                    return "Windows 7";

                return "Windows Server 2008 R2";
            }

            if (version.dwMajorVersion == 6 && version.dwMinorVersion == 0)
            {
                if (version.wProductType == VER_NT_WORKSTATION)
                    return "Windows Vista";

                return "Windows Server 2008";
            }

            if (version.dwMajorVersion == 5 && version.dwMinorVersion == 2)
            {
                if (version.wProductType == VER_NT_WORKSTATION)
                    return "Windows XP Professional x64 Edition";

                if ((version.wSuiteMask & VER_SUITE_WH_SERVER) == VER_SUITE_WH_SERVER)
                    return "Windows Home Server";

                return "Windows Server 2003";
            }

            if (version.dwMajorVersion == 5 && version.dwMinorVersion == 1)
                return "Windows XP";

            if (version.dwMajorVersion == 5 && version.dwMinorVersion == 0)
                return "Windows 2000";

            // Example: major 10, minor 0, product type 3 and suite mask 272 give "Unspecified OS
            // 10.0 (3, 272)".
            return $"{UnspecifiedName} {version.dwMajorVersion}.{version.dwMinorVersion} ({version.wProductType}, {version.wSuiteMask})";
        }
    }
}

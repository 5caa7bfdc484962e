using System;
using System.Runtime.InteropServices;

namespace ZenveVia.Common.Tools
{
    /// <summary>
    /// Handles a com object using RAII to free the com object when it's disposed.
    /// </summary>
    /// <typeparam name="T">The managed interface to the unmanaged com object.</typeparam>
    class ComRAII<T> : IDisposable
    {
        /// <summary>
        /// Throws if the ProgID is unknown, because the type lookup returns null.
        /// </summary>
        public ComRAII(string progID)
        {
            Instance = (T)Activator.CreateInstance(Type.GetTypeFromProgID(progID));
        }

        public T Instance { get; }

        /// <summary>
        /// Releases one reference only; Instance must not be used afterwards.
        /// </summary>
        public void Dispose()
        {
            Marshal.ReleaseComObject(Instance);
        }
    }
}

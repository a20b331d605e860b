// Replacement for the HSUtils library, which is not available: loading and freeing a native
// library and mapping its exports to delegates, through NativeLibrary so that it works on Linux.
using System;
using System.Runtime.InteropServices;

namespace HSUtils
{
    /// <summary>
    /// Native library helpers.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Loads a native library.
        /// </summary>
        /// <param name="path">Path or name of the library.</param>
        /// <returns>the loaded module, or IntPtr.Zero when it can't be loaded</returns>
        public static IntPtr loadLibrary(string path)
        {
            IntPtr module;

            return NativeLibrary.TryLoad(path, out module) ? module : IntPtr.Zero;
        }

        /// <summary>
        /// Frees a module returned by <see cref="loadLibrary"/>.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <returns>CommonReturnCode.SUCCESS, or CommonReturnCode.DLL_FREE_FAILED</returns>
        public static CommonReturnCode freeLibrary(IntPtr module)
        {
            try
            {
                NativeLibrary.Free(module);
            }
            catch (Exception)
            {
                return CommonReturnCode.DLL_FREE_FAILED;
            }

            return CommonReturnCode.SUCCESS;
        }

        /// <summary>
        /// Sets target to a delegate over an export of the module.
        /// </summary>
        /// <typeparam name="T">The delegate type.</typeparam>
        /// <param name="module">The module.</param>
        /// <param name="exportName">Name of the export.</param>
        /// <param name="target">The delegate, left as it is on failure.</param>
        /// <returns>CommonReturnCode.SUCCESS, or CommonReturnCode.DLL_FUNCTION_NOT_FOUND</returns>
        public static CommonReturnCode mapDLLFuncPtrToDelegate<T>(IntPtr module, string exportName, ref T target) where T : Delegate
        {
            IntPtr address;

            if (!NativeLibrary.TryGetExport(module, exportName, out address))
            {
                return CommonReturnCode.DLL_FUNCTION_NOT_FOUND;
            }

            target = Marshal.GetDelegateForFunctionPointer<T>(address);

            return CommonReturnCode.SUCCESS;
        }
    }
}

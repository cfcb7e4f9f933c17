/*
 * Wraps kernel32 calls to load a native DLL, look up its exported functions as managed delegates,
 * and unload it. The usual order is LoadLibrary for a module handle, then GetFunctionAddress with
 * that handle and a delegate type, then ReleaseLibrary once no delegate from that module will be
 * called again. No state is kept, so the caller owns each handle.
 */
using System;
using System.Runtime.InteropServices;

namespace EAPCADCommonHelper
{
    /// <summary>
    /// Values match the dwFlags bits of Win32 LoadLibraryEx; only LOAD_WITH_ALTERED_SEARCH_PATH is
    /// used in this class.
    /// </summary>
    public enum LoadLibraryFlags : uint
    {
        DONT_RESOLVE_DLL_REFERENCES = 0x00000001,
        LOAD_IGNORE_CODE_AUTHZ_LEVEL = 0x00000010,
        LOAD_LIBRARY_AS_DATAFILE = 0x00000002,
        LOAD_LIBRARY_AS_DATAFILE_EXCLUSIVE = 0x00000040,
        LOAD_LIBRARY_AS_IMAGE_RESOURCE = 0x00000020,
        LOAD_LIBRARY_SEARCH_APPLICATION_DIR = 0x00000200,
        LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000,
        LOAD_LIBRARY_SEARCH_DLL_LOAD_DIR = 0x00000100,
        LOAD_LIBRARY_SEARCH_SYSTEM32 = 0x00000800,
        LOAD_LIBRARY_SEARCH_USER_DIRS = 0x00000400,
        LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008
    }

    public class DllWrapper
    {
        #region 加载解除DLL相关库
        [DllImportAttribute("kernel32.dll", EntryPoint = "GetLastError")]
        public extern static UInt32 GetLastError();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hReservedNull, LoadLibraryFlags dwFlags);

        /// <summary>
        /// Bound under a different managed name so it does not clash with the public LoadLibrary
        /// wrapper below.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", SetLastError = true)]
        private static extern IntPtr LoadLibraryv(string lpFileName);

        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr handle, string funcname);

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern int FreeLibrary(IntPtr handle);
        #endregion

        /// <summary>
        /// 获取函数的地址并转成delegate
        /// </summary>
        /// <param name="dllModule">模块</param>
        /// <param name="functionName">函数名称</param>
        /// <param name="t">函数类型</param>
        /// <returns></returns>
        public static System.Delegate GetFunctionAddress(IntPtr dllModule, string functionName, Type t)
        {
            // GetProcAddress matches the exported name exactly, so functionName must equal the
            // export as written in the DLL, including case and any name decoration.
            var FunctionAddress = GetProcAddress(dllModule, functionName);
            if (FunctionAddress == IntPtr.Zero)
            {
                uint error = GetLastError();
                return null;
            }
            // t must be a non-generic delegate type whose signature matches the native function; a
            // mismatch is not detected here and only shows when the delegate is invoked.
            return Marshal.GetDelegateForFunctionPointer(FunctionAddress, t);
        }


        public static System.Delegate GetDelegateFromIntPtr(IntPtr address, Type t)
        {
            if (address == IntPtr.Zero)
                return null;

            return Marshal.GetDelegateForFunctionPointer(address, t);
        }

        /// <summary>
        /// Widens a 32-bit address value to IntPtr; zero means no function, the same as the IntPtr
        /// overload.
        /// </summary>
        public static System.Delegate GetDelegateFromIntPtr(Int32 address, Type t)
        {
            if (address == 0)
                return null;

            return Marshal.GetDelegateForFunctionPointer(new IntPtr(address), t);
        }

        public static IntPtr LoadLibrary(string lpFileName)
        {
            IntPtr hReservedNull = IntPtr.Zero;
            // With an absolute lpFileName, this flag makes Windows look for the DLL's dependencies
            // in that DLL's own folder first, not in the application's folder.
            LoadLibraryFlags flags = LoadLibraryFlags.LOAD_WITH_ALTERED_SEARCH_PATH;
            IntPtr handle = LoadLibraryEx(lpFileName, hReservedNull, flags);
            uint code = GetLastError();
            // IntPtr.Zero means the load failed; the caller has to check it.
            return handle;
        }

        /// <summary>
        /// 释放dll
        /// </summary>
        /// <returns>始终返回 0</returns>
        public static int ReleaseLibrary(IntPtr handle)
        {
            // Delegates built from this module must not be called after it is freed.
            FreeLibrary(handle);
            return 0;
        }
    }
}

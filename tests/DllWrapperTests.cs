/*
 * Exercises DllWrapper against system DLLs: loading a module, fetching an export as a typed
 * delegate, turning a raw address into one, and releasing the module. Calls go through CountWith,
 * which hands lstrlenA an ANSI copy of the text and checks the byte count returned. A wrong
 * address or delegate type shows as a failed count or an exception.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace EAPCADCommonHelper.Tests
{
    public class DllWrapperTests
    {
        private delegate int LstrlenA(IntPtr _text);

        private static readonly string m_Kernel32 = Path.Combine(Environment.SystemDirectory, "kernel32.dll");

        /// <summary>
        /// The cast throws InvalidCastException for a delegate of another type, and the finally
        /// frees the ANSI block even when the call throws.
        /// </summary>
        private static int CountWith(Delegate _lstrlen, string _text)
        {
            IntPtr text = Marshal.StringToHGlobalAnsi(_text);
            try
            {
                return ((LstrlenA)_lstrlen)(text);
            }
            finally
            {
                Marshal.FreeHGlobal(text);
            }
        }

        [Fact]
        public void LoadLibraryAndGetFunctionAddressCallAnExport()
        {
            IntPtr module = DllWrapper.LoadLibrary(m_Kernel32);

            Assert.Equal(4, CountWith(DllWrapper.GetFunctionAddress(module, "lstrlenA", typeof(LstrlenA)), "abcd"));
        }

        [Fact]
        public void MissingDllGivesZeroWithError126AndMissingExportGivesNull()
        {
            Assert.Equal(IntPtr.Zero, DllWrapper.LoadLibrary(Path.Combine(Environment.SystemDirectory, "no-such.dll")));
            // 126 is the Windows error for a module that cannot be found, so it must be read
            // straight after the failed load.
            Assert.Equal(126u, DllWrapper.GetLastError());

            Assert.Null(DllWrapper.GetFunctionAddress(DllWrapper.LoadLibrary(m_Kernel32), "NoSuchExport", typeof(LstrlenA)));
        }

        [Fact]
        public void GetDelegateFromIntPtrWrapsAnAddressAndGivesNullForZero()
        {
            IntPtr address = DllWrapper.GetProcAddress(DllWrapper.LoadLibrary(m_Kernel32), "lstrlenA");

            Assert.Equal(3, CountWith(DllWrapper.GetDelegateFromIntPtr(address, typeof(LstrlenA)), "cfg"));
            Assert.Null(DllWrapper.GetDelegateFromIntPtr(IntPtr.Zero, typeof(LstrlenA)));
            // An integer overload is also taken, and zero there gives null as well.
            Assert.Null(DllWrapper.GetDelegateFromIntPtr(0, typeof(LstrlenA)));
        }

        [Fact]
        public void ReleaseLibraryFreesTheDll()
        {
            // msi.dll is used because, unlike kernel32, it can be unloaded. The check after
            // release holds only while nothing else in the process still references it, since each
            // release drops one reference.
            IntPtr module = DllWrapper.LoadLibrary(Path.Combine(Environment.SystemDirectory, "msi.dll"));
            Assert.NotEqual(IntPtr.Zero, DllWrapper.GetProcAddress(module, "MsiOpenPackageW"));

            DllWrapper.ReleaseLibrary(module);

            // On a freed handle the lookup is expected to fail and give zero.
            Assert.Equal(IntPtr.Zero, DllWrapper.GetProcAddress(module, "MsiOpenPackageW"));
        }
    }
}

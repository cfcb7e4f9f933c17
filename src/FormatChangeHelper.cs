/*
 * Moves strings between managed code and unmanaged memory: it reads an ANSI C string from a
 * pointer, and it copies a string's UTF-8 bytes into a new native block.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace EAPCADCommonHelper
{
    public class FormatChangeHelper
    {
        #region MethodAttribute 方法

        #region PublicMethod 公开普通方法
        public static string IntPtr2String(IntPtr _pointer)
        {
            // Reads up to the first zero byte; IntPtr.Zero gives null.
            return Marshal.PtrToStringAnsi(_pointer);
        }

        public static void StringToUtf8(string pszObjectList, out IntPtr ppszObjectList, out Int32 size)
        {
            byte[] valueBytes = Encoding.UTF8.GetBytes(pszObjectList);
            size = valueBytes.Length;
            // The caller owns this block and frees it with Marshal.FreeHGlobal. No zero terminator
            // is added, so "aé" gives size 3.
            ppszObjectList = Marshal.AllocHGlobal(size);
            Marshal.Copy(valueBytes, 0, ppszObjectList, valueBytes.Length);
        }

        #endregion

        #endregion
    }
}

/*
 * Checks the two FormatChangeHelper conversions: text into an unmanaged UTF-8 block with its byte
 * count, and an ANSI block back into a string.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace EAPCADCommonHelper.Tests
{
    public class FormatChangeHelperTests
    {
        [Fact]
        public void StringToUtf8GivesTheUtf8BytesAndTheirCount()
        {
            // The text needs multi-byte UTF-8, so size must count bytes: 配 and 置 take three each,
            // the space one and é two, nine in all.
            FormatChangeHelper.StringToUtf8("配置 é", out IntPtr block, out int size);
            byte[] bytes = new byte[size];
            Marshal.Copy(block, bytes, 0, size);
            Marshal.FreeHGlobal(block);

            Assert.Equal(Encoding.UTF8.GetBytes("配置 é"), bytes);
        }

        [Fact]
        public void IntPtr2StringReadsAnsiTextAndNullForZero()
        {
            IntPtr text = Marshal.StringToHGlobalAnsi("Lang.json");
            try
            {
                Assert.Equal("Lang.json", FormatChangeHelper.IntPtr2String(text));
            }
            finally
            {
                Marshal.FreeHGlobal(text);
            }
            // A zero pointer gives null rather than throwing.
            Assert.Null(FormatChangeHelper.IntPtr2String(IntPtr.Zero));
        }
    }
}

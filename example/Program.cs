/*
 * Loads the DLL named by the first argument and calls its lstrlenA export through a delegate on a
 * UTF-8 copy of the second argument. It frees that block and the DLL, then prints what
 * EAPCADPathHelper gives for the file name and app name arguments.
 */
using System;
using System.Runtime.InteropServices;

// 用法: <dll 路径> <文本> <文件名> <应用名>
namespace EAPCADCommonHelper.Example
{
    public static class Program
    {
        private delegate int LstrlenA(IntPtr _text);

        public static void Main(string[] _args)
        {
            IntPtr module = DllWrapper.LoadLibrary(_args[0]);
            var lstrlen = (LstrlenA)DllWrapper.GetFunctionAddress(module, "lstrlenA", typeof(LstrlenA));

            // StringToUtf8's size covers only the given text's bytes, so the terminator is
            // appended here to give lstrlenA and IntPtr2String an end to stop at.
            FormatChangeHelper.StringToUtf8(_args[1] + "\0", out IntPtr text, out int size);
            // lstrlenA counts bytes, not characters, so an argument of é prints 2.
            Console.WriteLine("lstrlenA: " + lstrlen(text));
            Console.WriteLine("IntPtr2String: " + FormatChangeHelper.IntPtr2String(text));
            Marshal.FreeHGlobal(text);
            DllWrapper.ReleaseLibrary(module);

            var pathHelper = new EAPCADPathHelper();
            Console.WriteLine("GetFilePathFromEnv: \"" + pathHelper.GetFilePathFromEnv(_args[2]) + "\"");
            Console.WriteLine("GetCADCfgPath: \"" + pathHelper.GetCADCfgPath(_args[3]) + "\"");
            string logPath = "";
            pathHelper.GetCADCfgLogPath(ref logPath);
            Console.WriteLine("GetCADCfgLogPath: \"" + logPath + "\"");
        }
    }
}

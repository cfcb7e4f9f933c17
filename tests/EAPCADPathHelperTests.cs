/*
 * Checks EAPCADPathHelper against real machine state: the machine path in the registry, and a Caxa
 * folder beside the all-users desktop holding Lang.json and per-language cfg folders. xUnit builds
 * a fresh instance per test, so the field initializers snapshot that state before each test and
 * Dispose restores it. A random language name keeps the test folders apart from real ones.
 */
using System;
using System.IO;
using System.Runtime.Versioning;
using Microsoft.Win32;
using Xunit;

namespace EAPCADCommonHelper.Tests
{
    // These tests share the machine path and the all-users folder, so they sit in one class (never run at
    // once) and put both back as they found them.
    [SupportedOSPlatform("windows")]
    public sealed class EAPCADPathHelperTests : IDisposable
    {
        /// <summary>
        /// The parent of the common desktop is the all-users profile folder, so Public\Desktop
        /// gives Public\Caxa.
        /// </summary>
        private static readonly string m_Caxa = Path.Combine(Directory.GetParent(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory)).FullName, "Caxa");
        private static readonly string m_LangFile = m_Caxa + @"\SYDATO EAP Client\1.0\Cfg\Lang.json";
        private static readonly RegistryKey m_MachineEnvironment = Registry.LocalMachine.OpenSubKey(
            @"System\CurrentControlSet\Control\Session Manager\Environment", true);

        private readonly bool m_HadCaxa = Directory.Exists(m_Caxa);
        /// <summary>
        /// Null means no Lang.json existed, and Dispose then leaves it deleted.
        /// </summary>
        private readonly string m_OldLangJson = File.Exists(m_LangFile) ? File.ReadAllText(m_LangFile) : null;

        // The machine path as stored, unexpanded and of its own kind, so that it is put back as it was.
        private readonly object m_OldPath = m_MachineEnvironment.GetValue("path", null, RegistryValueOptions.DoNotExpandEnvironmentNames);
        private readonly RegistryValueKind m_OldPathKind = m_MachineEnvironment.GetValueKind("path");
        private readonly string m_Temp = Directory.CreateTempSubdirectory().FullName;
        private readonly string m_Lang = "test-" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            // The path is put back first, so a failing delete below cannot leave the machine path
            // changed.
            m_MachineEnvironment.SetValue("path", m_OldPath, m_OldPathKind);
            Directory.Delete(m_Temp, true);
            // If the test created Caxa, deleting the whole folder also removes Lang.json and the
            // cfg folders.
            if (!m_HadCaxa)
            {
                if (Directory.Exists(m_Caxa))
                    Directory.Delete(m_Caxa, true);
                return;
            }
            if (Directory.Exists(CfgFolder("")))
                Directory.Delete(CfgFolder(""), true);
            DeleteLangJson();
            if (m_OldLangJson != null)
                File.WriteAllText(m_LangFile, m_OldLangJson);
        }

        private static void DeleteLangJson()
        {
            if (File.Exists(m_LangFile))
                File.Delete(m_LangFile);
        }

        private string CfgFolder(string _appName)
        {
            // Joins Caxa, SYDATO CAD, cfg, the language name and the app name with backslashes; an
            // empty app name gives the language folder itself.
            return m_Caxa + @"\SYDATO CAD\cfg\" + m_Lang + @"\" + _appName;
        }

        private void WriteLangJson()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(m_LangFile));
            // The helper is expected to take the language folder name from this Lang key.
            File.WriteAllText(m_LangFile, "{ \"Lang\": \"" + m_Lang + "\" }");
        }

        [Fact]
        public void GetFilePathFromEnvSearchesEveryMachinePathFolder()
        {
            string first = Directory.CreateDirectory(Path.Combine(m_Temp, "first")).FullName;
            string second = Directory.CreateDirectory(Path.Combine(m_Temp, "second")).FullName;
            File.WriteAllText(Path.Combine(first, "a.cfg"), "");
            File.WriteAllText(Path.Combine(second, "b.cfg"), "");
            // The first folder has a trailing backslash, yet a.cfg must come back with one
            // separator. Only the registry value changes, not this process's path, so a pass shows
            // the helper reads the machine value.
            Environment.SetEnvironmentVariable("path", first + @"\;" + second, EnvironmentVariableTarget.Machine);

            var pathHelper = new EAPCADPathHelper();
            Assert.Equal(first + @"\a.cfg", pathHelper.GetFilePathFromEnv("a.cfg"));
            Assert.Equal(second + @"\b.cfg", pathHelper.GetFilePathFromEnv("b.cfg"));
            // A name found in no folder gives an empty string.
            Assert.Equal("", pathHelper.GetFilePathFromEnv("c.cfg"));
        }

        [Fact]
        public void GetCADCfgPathGivesEmptyWithoutLangJson()
        {
            DeleteLangJson();

            Assert.Equal("", new EAPCADPathHelper().GetCADCfgPath("App"));
        }

        [Fact]
        public void GetCADCfgPathGivesTheAppFolderUnderTheLangFolder()
        {
            WriteLangJson();
            Directory.CreateDirectory(CfgFolder("App"));

            Assert.Equal(CfgFolder("App"), new EAPCADPathHelper().GetCADCfgPath("App"));
        }

        [Fact]
        public void GetCADCfgPathAnswersLaterCallsAsTheFirst()
        {
            WriteLangJson();
            Directory.CreateDirectory(CfgFolder("App"));
            var pathHelper = new EAPCADPathHelper();

            // Asking twice for a missing app, then for an existing one, shows a miss is not
            // remembered.
            Assert.Equal("", pathHelper.GetCADCfgPath("Other"));
            Assert.Equal("", pathHelper.GetCADCfgPath("Other"));
            Assert.Equal(CfgFolder("App"), pathHelper.GetCADCfgPath("App"));
        }

        [Fact]
        public void GetCADCfgLogPathGivesTheLogFolderOrEmpty()
        {
            WriteLangJson();
            var pathHelper = new EAPCADPathHelper();
            // The sentinel shows a missing Log folder overwrites the value with empty. The second
            // call on the same instance then finds the new folder.
            string logPath = "unset";

            pathHelper.GetCADCfgLogPath(ref logPath);
            Assert.Equal("", logPath);

            Directory.CreateDirectory(CfgFolder("Log"));
            pathHelper.GetCADCfgLogPath(ref logPath);
            Assert.Equal(CfgFolder("Log"), logPath);
        }
    }
}

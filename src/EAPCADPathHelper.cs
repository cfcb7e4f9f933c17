/*
 * Finds configuration folders and files on the local machine. GetCADCfgPath works out a
 * language-specific config base folder once through GetReleaseConfigPath, caches it in
 * m_CADCfgPath, and appends a subfolder name. GetCADCfgLogPath is that same lookup for "Log".
 * GetFilePathFromEnv searches the machine-level PATH entries for a file.
 */
using JsonObjectHelper;
using System;
using System.IO;

namespace EAPCADCommonHelper
{
    public class EAPCADPathHelper
    {

        #region fieldAttribute 字段

        /// <summary>
        /// An empty value means the base folder has not been found yet, so the next call tries
        /// again.
        /// </summary>
        private string m_CADCfgPath = string.Empty; //cad cfg路径

        #endregion

        #region MethodAttribute 方法

        #region PublicMethod 公开普通方法

        /// <summary>
        /// 获取 cad cfg的路径
        /// </summary>
        /// <returns></returns>
        public string GetCADCfgPath(string _appName)
        {
            string strCfgPath = "";
            // Only a non-empty result is reused; if the language file was missing, the lookup runs
            // again on every call.
            if (m_CADCfgPath != string.Empty)
            {
                strCfgPath = m_CADCfgPath;
            }
            else
            {
                GetReleaseConfigPath(ref strCfgPath);
            }

            m_CADCfgPath = strCfgPath;
            strCfgPath = strCfgPath + @"\" + _appName;
            // Returns "" rather than a path that does not exist, so callers only need to test for
            // empty.
            if (!Directory.Exists(strCfgPath))
            {
                strCfgPath = "";
            }
            return strCfgPath;
        }

        public void GetCADCfgLogPath(ref string _path)
        {
            _path = GetCADCfgPath("Log");
        }


        /// <summary>
        ///  获取文件路径从环境变量
        /// </summary>
        /// <param name="_strFileName">文件全称</param>
        /// <returns></returns>
        public string GetFilePathFromEnv(string _strFileName)
        {
            // Reads only the machine-level PATH, not the user or process PATH; if it is unset,
            // null plus ";" gives ";" and the loop sees one empty entry.
            string strPath = System.Environment.GetEnvironmentVariable("path", EnvironmentVariableTarget.Machine);
            // The trailing separator lets the loop below treat the last entry like the others.
            strPath += ";";
            string strPathValue = string.Empty;
            int iIndex = strPath.IndexOf(';');
            while (iIndex != -1)
            {
                strPathValue = strPath.Substring(0, iIndex);
                strPath = strPath.Substring(iIndex + 1);
                // Adds a backslash only when there is none, so "C:\Tools" and "C:\Tools\" both
                // become "C:\Tools\name".
                if (strPathValue.LastIndexOf('\\') != strPathValue.Length - 1)
                {
                    strPathValue += "\\";
                }
                strPathValue += _strFileName;
                if (File.Exists(strPathValue))
                {
                    // Entries are tried in PATH order and the first existing file wins.
                    return strPathValue;
                }
                iIndex = strPath.IndexOf(';');
            }
            return "";
        }

        #endregion

        #region PrivityMethod 非公开普通方法
        private void GetReleaseConfigPath(ref string _path)
        {
            _path = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            // Going up one level from the common desktop turns, for example,
            // C:\Users\Public\Desktop into C:\Users\Public.
            GetParentPath(ref _path, 1);

            string langPath = _path + @"\Caxa\SYDATO EAP Client\1.0\Cfg\Lang.json";
            if (!File.Exists(langPath))
            {
                _path = string.Empty;
                return;
            }

            JsonObject langJsonObj = new JsonObject();
            langJsonObj.CreateFromFile(langPath);
            string strLang = langJsonObj.GetStringValue("Lang");

            _path = _path + @"\Caxa\SYDATO CAD\cfg\";
            // The Lang value names the final folder; for example, "zh-CN" gives ...\cfg\zh-CN.
            _path = _path + strLang;

        }

        private void GetDebugConfigPath(ref string _path)
        {
            _path = @"N:\CADIntegration\CADAddOn\config\Cfg\zh-CN";
        }

        private void GetParentPath(ref string _path, int _level)
        {
            DirectoryInfo parentDirectory = new DirectoryInfo(_path);
            while (_level != 0)
            {
                _level--;
                // _level must not be greater than the path's depth; at a root, GetParent returns
                // null and the next FullName throws.
                parentDirectory = Directory.GetParent(parentDirectory.FullName);
            }
            _path = parentDirectory.FullName;
        }
        #endregion

        #endregion
    }
}

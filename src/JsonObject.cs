/*
 * Parses a JSON file once and then answers string lookups on its top-level keys from the kept root
 * element.
 */
using System.IO;
using System.Text.Json;

namespace JsonObjectHelper
{
    public class JsonObject
    {
        #region fieldAttribute 字段

        private JsonElement m_Root; //文件的根对象

        #endregion

        #region PublicMethod 公开普通方法

        /// <summary>
        /// 从 json 文件读取对象
        /// </summary>
        /// <param name="_strFilePath">文件路径</param>
        public void CreateFromFile(string _strFilePath)
        {
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(_strFilePath)))
            {
                // The clone outlives the disposed document, so lookups stay valid after the using
                // block.
                m_Root = doc.RootElement.Clone();
            }
        }

        /// <summary>
        /// 获取顶层键的字符串值
        /// </summary>
        /// <param name="_strKey">键名</param>
        /// <returns></returns>
        public string GetStringValue(string _strKey)
        {
            // Throws if the key is missing or its value is not a string, and also throws if no
            // file was loaded.
            return m_Root.GetProperty(_strKey).GetString();
        }

        #endregion
    }
}

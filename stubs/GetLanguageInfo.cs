// 厂商多语言资源库 LanguageResource 的替代实现（原库无法取得）：按编号读取消息文件中的文字。
// 消息文件随主代码发布：src/LanguageResource/{名称}.xml，复制到程序目录的 LanguageResource 下。
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace LanguageResource.EntityLibrary
{
    public class GetLanguageInfo
    {
        private readonly Dictionary<string, string> infos = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 读取 LanguageResource/{resourceName}.xml：&lt;Info ID="编号"&gt;文字&lt;/Info&gt;
        /// </summary>
        public static GetLanguageInfo CreateInstance(string resourceName)
        {
            GetLanguageInfo gli = new GetLanguageInfo();
            string path = Path.Combine(AppContext.BaseDirectory, "LanguageResource", resourceName + ".xml");
            foreach (XElement info in XDocument.Load(path).Root.Elements("Info"))
            {
                gli.infos[(string)info.Attribute("ID")] = info.Value;
            }
            return gli;
        }

        public string GetInfoDesc(string infoID)
        {
            string desc;
            return infos.TryGetValue(infoID, out desc) ? desc : null;
        }
    }
}

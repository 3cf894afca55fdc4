/*
 * Looks up message text by info ID: LgcGetRes forwards each call to one shared
 * AlraTiaResourceInfo, which reads from a GetLanguageInfo instance created for "Logic".
 */
using System;
using LanguageResource.EntityLibrary;

namespace AlraTia
{
    /// <summary>
    /// 获得资源文件信息
    /// </summary>
    public static class LgcGetRes
    {
        /// <summary>
        /// 静态变量-资源信息实体
        /// </summary>
        private static AlraTiaResourceInfo objResource = new AlraTiaResourceInfo();
        public static string GetInfo(String infoID)
        {
            return objResource.GetInfo(infoID);
        }
    }
    /// <summary>
    /// 异常信息
    /// </summary>
    public class AlraTiaResourceInfo
    {
        private GetLanguageInfo gli;
        public AlraTiaResourceInfo()
        {
            gli = GetLanguageInfo.CreateInstance("Logic");
        }

        public string GetInfo(String infoID)
        {
            string temp = gli.GetInfoDesc(infoID);
            // Null and empty results both come back as an empty string, so callers never receive
            // null.
            if (String.IsNullOrEmpty(temp)) temp = "";
            return temp;
        }
    }
}

/*
 * Builds bill-logic objects from a type name. A static constructor maps the simple name of each
 * type in the executing assembly to its full name. Factory looks the name up there and creates
 * that type through Activator, or returns a plain Lgc_Bill_SubBase when the name is unknown.
 */
using System;
using System.Collections.Generic;
using LgcPUB;

namespace AlraTia
{
    /// <summary>
    /// WMS特殊
    /// </summary>
    public static class AlraTiaFactory
    {
        private static Dictionary<string, string> moduleNameDic;
        static AlraTiaFactory()
        {
            moduleNameDic = new Dictionary<string, string>(100, StringComparer.OrdinalIgnoreCase);

            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            Type[] types = assembly.GetTypes();
            foreach (Type t in types)
            {
                // The lookup ignores case and namespace, so when two types share a simple name
                // only the first one met is kept.
                if (!moduleNameDic.ContainsKey(t.Name))
                {
                    moduleNameDic.Add(t.Name, t.FullName);
                }
            }
        }
        /// <summary>
        /// 工厂方法
        /// </summary>
        public static LgcPUB.Lgc_Bill_Base Factory(string moduleName)
        {
            if (moduleNameDic.ContainsKey(moduleName))
            {
                string LgcChildClassName = moduleNameDic[moduleName];
                System.Runtime.Remoting.ObjectHandle objChildClass = Activator.CreateInstance(null, LgcChildClassName);
                return (Lgc_Bill_SubBase)objChildClass.Unwrap();
            }
            else
            {
                return new Lgc_Bill_SubBase();
            }
        }
    }
}

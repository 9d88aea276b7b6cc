// Stand-in for the salary application's own framework (Salary.SystemFramework), which the host
// program hands to this library and which is not part of it: only the member the library calls.
using System;
using System.IO;

namespace Salary.SystemFramework
{
    public class ApplicationConfiguration
    {
        /// <summary>
        /// 返回以应用程序目录为起点的资源文件的完整路径，路径中的反斜杠换成本机的分隔符
        /// </summary>
        public static string GetResourceFileName(string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName.Replace('\\', Path.DirectorySeparatorChar));
        }
    }
}

/*
 * Win32 mpr.dll imports for adding and cancelling network drive connections.
 */
using System.Runtime.InteropServices;

namespace Fetch.Common
{
    /// <summary>
    /// MapNetDrive映射映射网络驱动器，调用mpr.dll文件
    /// 
    /// </summary>
    public class MapNetDrive
    {
        [DllImport("mpr.dll")]
        public static extern WNetCancelConnection2ReturnCode WNetCancelConnection2(string strResourceName, ConnectionType connectionType, bool bForce);

        /// <summary>
        /// Arguments follow the Win32 order: password before user name, resource structure by
        /// reference.
        /// </summary>
        [DllImport("mpr.dll")]
        public static extern WNetAddConnection2ReturnCode WNetAddConnection2(ref NetResource netResource, string strPassword, string strUserName, ConnectionOption dwFlags);
    }
}

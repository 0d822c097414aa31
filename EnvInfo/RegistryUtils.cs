using Microsoft.Win32;
using System.Security;
using System.Security.AccessControl;

namespace EnvInfo
{
    public class RegistryUtils
    {
        /// <summary>
        /// Returns null if the key is missing. When the open is refused, it is tried once more
        /// asking only to query values (KEY_QUERY_VALUE).
        /// </summary>
        public static RegistryKey OpenSubKeyRetry(RegistryKey baseKey, string name, RegistryKeyPermissionCheck permissionCheck)
        {
            try
            {
                return baseKey.OpenSubKey(name, permissionCheck);
            }
            catch (SecurityException)
            {
                return baseKey.OpenSubKey(name, permissionCheck, RegistryRights.QueryValues);
            }
        }
    }
}

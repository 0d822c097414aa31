/*
 * Reads the local machine's registry to report the installed .NET Framework 4.x version, the IIS
 * version, the Excel and Access versions with their Click-to-Run and bitness state, and the
 * Windows release ID and build number. Every detector goes through GetRegistryValue or
 * IsRegistryKeyExists, which give null or false when a key or value is absent, so absence always
 * means "not detected" rather than an error. The Office detectors run in order: version from the
 * CurVer ProgID, then a ClickToRunStore key check, then IsOffice64bit with that same version.
 */
using EnvInfo;
using Microsoft.Win32;
using System;

namespace EnvInfo
{
    public class EnvInfoUtil
    {
        #region Reg

        /// <summary>
        /// Opens the hive in the default view, then the subkey read-only, and returns the raw value
        /// object. It returns null when the hive, subkey or value is missing. Passing a null
        /// valueName reads the key's unnamed default value, which the Office CurVer lookups rely
        /// on.
        /// </summary>
        public static object GetRegistryValue(RegistryHive hive, string key, string valueName)
        {
            // from MSDN: By default, 32-bit applications that access a 64-bit registry will be redirected to the 32-bit view

            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            {
                if (baseKey != null)
                {
                    using (RegistryKey subKey = RegistryUtils.OpenSubKeyRetry(baseKey, key, RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (subKey != null)
                        {
                            object value = subKey.GetValue(valueName, null);
                            if (value != null)
                                return value;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same open sequence as GetRegistryValue, but only reports whether the subkey could be
        /// opened; no values are read.
        /// </summary>
        public static bool IsRegistryKeyExists(RegistryHive hive, string key)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            {
                if (baseKey != null)
                {
                    using (RegistryKey subKey = RegistryUtils.OpenSubKeyRetry(baseKey, key, RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (subKey != null)
                            return true;
                    }
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Maps the v4 Full "Release" DWORD to a version object, and only when "Install" equals 1.
        /// Example: 461810 falls in 461808..461814 and gives 472, 461900 gives 480, and 461000
        /// gives null.
        /// </summary>
        public static NetFwVer GetNetFwVersion()
        {
            // Any exception, such as a value of an unexpected type failing the int cast, is
            // swallowed, and the method falls through to return null.
            try
            {
                object installValue = EnvInfoUtil.GetRegistryValue(RegistryHive.LocalMachine, @"Software\Microsoft\NET Framework Setup\NDP\v4\Full", "Install");
                if (installValue != null)
                {
                    if ((int)installValue == 1)
                    {
                        object releaseValue = EnvInfoUtil.GetRegistryValue(RegistryHive.LocalMachine, @"Software\Microsoft\NET Framework Setup\NDP\v4\Full", "Release");
                        if (releaseValue != null)
                        {
                            int release = (int)releaseValue;
                            if (release >= 461808)
                            {
                                // Every release above 461814 is reported as 4.8, so later releases
                                // are not told apart from it.
                                if (release <= 461814)
                                {
                                    return new NetFwVer(472, "v4.7.2");
                                }
                                else
                                {
                                    return new NetFwVer(480, "v4.8");
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Unlike GetNetFwVersion, this has no try/catch, so a failing cast reaches the caller.
        /// </summary>
        public static bool IsNetFw4_7_1orNewer()
        {
            object installValue = EnvInfoUtil.GetRegistryValue(RegistryHive.LocalMachine, @"Software\Microsoft\NET Framework Setup\NDP\v4\Full", "Install");
            if (installValue != null)
            {
                if ((int)installValue == 1)
                {
                    object releaseValue = EnvInfoUtil.GetRegistryValue(RegistryHive.LocalMachine, @"Software\Microsoft\NET Framework Setup\NDP\v4\Full", "Release");
                    if (releaseValue != null)
                    {
                        int release = (int)releaseValue;
                        if (release >= 461308)	// installs 4.7.1 or higher (http://stackoverflow.com/questions/27043454/getting-net-framework-version-using-csharp)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Both MajorVersion and MinorVersion must exist. If either is missing, both outs are -1
        /// and the result is false, so callers can test the return value alone.
        /// </summary>
        public static bool GetIISVersion(out int iisVerMajor, out int iisVerMinor)
        {
            object verMajor = EnvInfoUtil.GetRegistryValue(RegistryHive.LocalMachine, @"Software\Microsoft\InetStp", "MajorVersion");
            object verMinor = EnvInfoUtil.GetRegistryValue(RegistryHive.LocalMachine, @"Software\Microsoft\InetStp", "MinorVersion");

            if (verMajor != null && verMinor != null)
            {
                iisVerMajor = (int)verMajor;
                iisVerMinor = (int)verMinor;
                return true;
            }
            else
            {
                iisVerMajor = -1;
                iisVerMinor = -1;
                return false;
            }
        }

        /// <summary>
        /// Excel is detected only by its CurVer ProgID. The outs keep their defaults (0, false,
        /// null) unless that ProgID is found.
        /// </summary>
        public static bool GetLocalExcelInfoFromReg(out int excelVer, out bool isC2R, out bool? is64bit)
        {
            excelVer = 0;
            isC2R = false;
            is64bit = null;
            bool isDetect = false;

            // A null value name reads the default value of the key, which holds text such as
            // "Excel.Application.16".
            object excelAppCurverValue = EnvInfoUtil.GetRegistryValue(RegistryHive.ClassesRoot, @"Excel.Application\CurVer", null);
            if (excelAppCurverValue != null)
            {
                string excelAppCurver = excelAppCurverValue.ToString();
                if (excelAppCurver.StartsWith("Excel.Application."))
                {
                    // The part after the prefix is the version: "Excel.Application.16" gives 16,
                    // which then builds the Office "16.0" key paths below.
                    excelVer = int.Parse(excelAppCurver.Substring("Excel.Application.".Length));
                    isDetect = true;
                }
            }

            if (isDetect)
            {
                // Click-to-Run is taken as true if a ClickToRunStore key exists under the native
                // Office path, or under the Wow6432Node path when the native one is absent.
                isC2R = EnvInfoUtil.IsRegistryKeyExists(RegistryHive.LocalMachine, string.Format(@"Software\Microsoft\Office\{0}.0\ClickToRunStore", excelVer));
                if (!isC2R)
                {
                    isC2R = EnvInfoUtil.IsRegistryKeyExists(RegistryHive.LocalMachine, string.Format(@"Software\Wow6432Node\Microsoft\Office\{0}.0\ClickToRunStore", excelVer));
                }

                is64bit = IsOffice64bit(excelVer);
            }

            return isDetect;
        }

        /// <summary>
        /// Although the parameter is named for Outlook, the Excel and Access detectors pass their
        /// own version here; bitness is always read from the Outlook subkey of that Office version.
        /// </summary>
        public static bool? IsOffice64bit(int outlookVer)
        {
            object bitnessValue = EnvInfoUtil.GetRegistryValue(RegistryHive.LocalMachine, string.Format(@"Software\Microsoft\Office\{0}.0\Outlook", outlookVer), "Bitness");
            object bitnessValue2 = EnvInfoUtil.GetRegistryValue(RegistryHive.LocalMachine, string.Format(@"Software\Wow6432Node\Microsoft\Office\{0}.0\Outlook", outlookVer), "Bitness");	// if ms office installer is 32-bit, but os is 64-bit

            // The native-path value wins, and the Wow6432Node value is only used when the native
            // one is missing.
            object _bitnessValue = bitnessValue != null ? bitnessValue : bitnessValue2;
            if (_bitnessValue != null)
            {
                // Only the exact strings "x86" and "x64" map to false and true. Any other text, or
                // no value, gives null, meaning unknown.
                if (_bitnessValue.ToString() == "x86")
                {
                    return false;
                }
                else if (_bitnessValue.ToString() == "x64")
                {
                    return true;
                }
            }

            return null;
        }

        /// <summary>
        /// Same steps as GetLocalExcelInfoFromReg, driven by the Access.Application CurVer ProgID
        /// instead of Excel's.
        /// </summary>
        public static bool GetLocalAccessInfoFromReg(out int accessVer, out bool isC2R, out bool? is64bit)
        {
            accessVer = 0;
            isC2R = false;
            is64bit = null;
            bool isDetect = false;

            object accessAppCurverValue = EnvInfoUtil.GetRegistryValue(RegistryHive.ClassesRoot, @"Access.Application\CurVer", null);
            if (accessAppCurverValue != null)
            {
                string accessAppCurver = accessAppCurverValue.ToString();
                if (accessAppCurver.StartsWith("Access.Application."))
                {
                    accessVer = int.Parse(accessAppCurver.Substring("Access.Application.".Length));
                    isDetect = true;
                }
            }

            if (isDetect)
            {
                isC2R = EnvInfoUtil.IsRegistryKeyExists(RegistryHive.LocalMachine, string.Format(@"Software\Microsoft\Office\{0}.0\ClickToRunStore", accessVer));
                if (!isC2R)
                {
                    isC2R = EnvInfoUtil.IsRegistryKeyExists(RegistryHive.LocalMachine, string.Format(@"Software\Wow6432Node\Microsoft\Office\{0}.0\ClickToRunStore", accessVer));
                }

                is64bit = IsOffice64bit(accessVer);
            }

            return isDetect;
        }
                
        /// <summary>
        /// Returns null when the ReleaseId value is missing. Otherwise it returns an object that
        /// always keeps the raw text.
        /// </summary>
        public static WindowsReleaseId DetectWindowsReleaseId()
        {
            // Do NOT use ProductName registry value of it. It is not reliable - win 7, win 10...

            object releaseIdValue = EnvInfoUtil.GetRegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId");
            if (releaseIdValue != null)
            {
                string releaseIdString = releaseIdValue.ToString();	// "1803"
                int releaseIdNum;
                if (int.TryParse(releaseIdString, out releaseIdNum))
                {
                    return new WindowsReleaseId(releaseIdString, releaseIdNum);
                }

                // A non-numeric release ID is still returned, with only its integer form left
                // null.
                return new WindowsReleaseId(releaseIdString, null);
            }

            return null;
        }

        /// <summary>
        /// Returns null both when CurrentBuild is missing and when its text does not parse as an
        /// integer.
        /// </summary>
        public static int? DetectWindowsBuildNum()
        {
            object buildNumValue = EnvInfoUtil.GetRegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuild");
            if (buildNumValue != null)
            {
                string buildNumString = buildNumValue.ToString();	// "17134"
                int buildNum;
                if (int.TryParse(buildNumString, out buildNum))
                {
                    return buildNum;
                }
            }

            return null;
        }
    }
}

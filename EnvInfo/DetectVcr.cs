using Microsoft.Win32;
using System;
using System.Text.RegularExpressions;

namespace EnvInfo
{
    public class DetectVCR
    {
        // We can detect VCR 2015..2019 if it's Release (GA) or Debug. We can't detect RC or other (unofficial) branches, cos there are no registry keys for them.
        public EVcrVer Detect2015_19_x64()
        {
            bool dvVer2015_Checked = DetectVCR2015_x64();
            if (dvVer2015_Checked)
            {
                return EVcrVer.v2015;
            }

            // since 2015 GA (Release), there is key 'Installer\Dependencies'
            EVcrVer ver2015_19 = DetectVCR2015_or_newer_x64();
            if (ver2015_19 == EVcrVer.none)
            {
                // Debug version detect from Visual Studio registry. Cos this reg key is not exist, like for Release.
                ver2015_19 = DetectVCR_fromVisualStudio_x64();
            }

            return ver2015_19;
        }

        /// <summary>
        /// Visual C++ Runtime 2015..2019 (includes debug version)
        /// </summary>
        private static EVcrVer DetectVCR2015_or_newer_x64()
        {
            // Trailing backslash lets the subkey name be appended directly when building the
            // Dependents path below.
            string keyPath = @"Installer\Dependencies\";
            string[] subKeyNames = GetRegistryKeySubKeyNames(RegistryHive.ClassesRoot, keyPath);
            if (subKeyNames != null)
            {
                foreach (string subKeyName in subKeyNames)
                {
                    // Matches names like "VC,redist.x64,amd64,14.24,..." and captures major 14 and
                    // minor 24; lazy groups still take all digits because a dot must follow each.
                    Match match = regex.Match(subKeyName);
                    if (match.Success)
                    {
                        int verMajor;
                        if (int.TryParse(match.Groups["ver_major"].Value, out verMajor))
                        {
                            int verMinor;
                            // A failed parse leaves verMinor at 0, which the mapping below treats
                            // as 2015.
                            int.TryParse(match.Groups["ver_minor"].Value, out verMinor);
                            // Only major 14 and above are the 2015-or-newer runtimes; older redist
                            // entries are skipped and the loop continues.
                            if (verMajor >= 14)
                            {
                                // search subkey with guid

                                string[] subKeySubKeyNames = GetRegistryKeySubKeyNames(RegistryHive.ClassesRoot, keyPath + subKeyName + @"\Dependents");
                                // A dependency key without a braced Dependents subkey is treated
                                // as not installed, so the search moves on to the next name.
                                bool hasGuidSubKey = HasGuidSubkey(subKeySubKeyNames);
                                if (hasGuidSubKey)
                                {
                                    // 2015 Release (and so Debug)
                                    // 2015 update 1 Debug = 14.0
                                    // 2015 update 2 Release (and so Debug) = 14.0, Debug = 14.1
                                    // 2015 update 3 Release (and so Debug) = 14.0, Debug = 14.1

                                    // 2017 Release (and so Debug) = 14.1
                                    // 2017 Debug = 14.2

                                    // 2019 Release (and so Debug) = minimal 14.20
                                    //		tested versions: 14.20, 14.21, 14.22, 14.23, 14.24

                                    EVcrVer ver = EVcrVer.v2015;
                                    // The family is taken from the first digit of the minor
                                    // number, so 14.1 and 14.16 both give 2017, and 14.2 or 14.24
                                    // give 2019 or newer.
                                    string verMinorAsString = verMinor.ToString();
                                    // int.ToString never returns an empty string, so this branch
                                    // always runs.
                                    if (verMinorAsString.Length > 0)
                                    {
                                        int verMinorFirstDigit = int.Parse(verMinorAsString.Substring(0, 1));
                                        if (verMinorFirstDigit == 0)
                                        {
                                            ver = EVcrVer.v2015;
                                        }
                                        else if (verMinorFirstDigit == 1)
                                        {
                                            ver = EVcrVer.v2017;
                                        }
                                        else
                                        {
                                            ver = EVcrVer.v2019_or_newer;
                                        }
                                    }
                                    // The first matching subkey wins; enumeration order decides
                                    // the result when several runtimes are registered.
                                    return ver;
                                }
                            }
                        }
                    }
                }
            }

            // Also returned when the Dependencies key cannot be opened.
            return EVcrVer.none;
        }

        private static bool HasGuidSubkey(string[] subKeyNames)
        {
            if (subKeyNames != null && subKeyNames.Length > 0)
            {
                for (int i = 0; i < subKeyNames.Length; i++)
                {
                    string theSubkey = subKeyNames[i];
                    if (theSubkey != null)
                    {
                        // Only brace wrapping is checked, not the GUID format itself.
                        bool isGuid = theSubkey.StartsWith("{") && theSubkey.EndsWith("}");
                        if (isGuid)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        // Visual C++ Runtime 2015
        private static bool DetectVCR2015_x64()
        {
            // Fixed product key; its presence alone counts as 2015, which is why it is checked
            // before the generic scan.
            string keyPath = @"SOFTWARE\Classes\Installer\Dependencies\{d992c12e-cab2-426f-bde3-fb8c53950b0d}";
            return IsRegistryKeyExists(RegistryHive.LocalMachine, keyPath);
        }

        private static bool IsRegistryKeyExists(RegistryHive hive, string key)
        {
            // OpenBaseKey opens the local registry.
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

        /// <summary>
        /// Returns null rather than an empty array when the key cannot be opened; callers check for
        /// null.
        /// </summary>
        private static string[] GetRegistryKeySubKeyNames(RegistryHive hive, string key)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            {
                if (baseKey != null)
                {
                    using (RegistryKey subKey = RegistryUtils.OpenSubKeyRetry(baseKey, key, RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (subKey != null)
                            return subKey.GetSubKeyNames();
                    }
                }
            }
            return null;
        }


        // Visual C++ Runtime 2015 Debug (only Release is detected from installer)
        // Visual C++ Runtime 2017 Debug (only Release is detected from installer)
        // Visual C++ Runtime 2019 Debug (only Release is detected from installer)
        // and others
        private static EVcrVer DetectVCR_fromVisualStudio_x64()
        {
            //				VCR			Visual Studio
            //		2015	v14.0		14.0
            //		2015	v14.1		14.0		rare
            //		2017	v14.1		14.1
            //		2017	v14.2		14.2
            //		2019	v14.20		14.2		rare
            //		2019	v14.21		14.2		rare
            //		2019	v14.22		14.2		rare
            //		2019	v14.23		14.2		rare
            //		2019	v14.24		14.2
            //		XX		v14.3 +		14.3 +

            string keyPath64 = @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64";
            // The Wow6432Node path is tried second, so the native view takes priority when both
            // exist.
            string keyPath32 = @"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\14.0\VC\Runtimes\x64";

            string[] keyPaths = { keyPath64, keyPath32 };

            using (var hklm64Key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
            {
                if (hklm64Key != null)
                {
                    foreach (string keyPath in keyPaths)
                    {
                        // We can read absent values from registry key with flag KEY_QUERY_VALUE (RegistryKeyPermissionCheck.ReadSubTree).
                        // From Microsoft docs: "If the key has not been opened with the correct access rights, Value defaults to a null reference (Nothing in Visual Basic)."
                        // But we can't read all registry key values and sub-keys with this flag. Need a high flags KEY_ENUMERATE_SUB_KEYS and KEY_QUERY_VALUE.

                        using (RegistryKey keyVCRRuntimesX64 = RegistryUtils.OpenSubKeyRetry(hklm64Key, keyPath, RegistryKeyPermissionCheck.ReadSubTree))
                        {
                            if (keyVCRRuntimesX64 != null)
                            {
                                object installed = keyVCRRuntimesX64.GetValue("Installed", null);
                                // The direct cast throws if Installed is stored as anything other
                                // than a DWORD.
                                if (installed != null && (int)installed == 1)
                                {
                                    // The second null check covers a value of null stored in the
                                    // registry.
                                    string vcrVer = (keyVCRRuntimesX64.GetValue("Version", string.Empty) ?? string.Empty).ToString();
                                    if (!string.IsNullOrEmpty(vcrVer))
                                    {
                                        // "v14.24.28127.04" splits into 14, 24, 28127, 04; any
                                        // other shape with a count other than 4 is ignored.
                                        string[] numbers = vcrVer.Split(new char[] { 'v', '.' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (numbers.Length == 4)
                                        {
                                            int outVcrVerMajor;
                                            if (int.TryParse(numbers[0], out outVcrVerMajor))
                                            {
                                                int outVcrVerMinor;
                                                // An unparsable minor becomes 0 and maps to 2015.
                                                int.TryParse(numbers[1], out outVcrVerMinor);

                                                string verMinorAsString = outVcrVerMinor.ToString();

                                                // Same first-digit mapping as in the Dependencies
                                                // scan: 0 gives 2015, 1 gives 2017, anything else
                                                // gives 2019 or newer.
                                                EVcrVer ver = EVcrVer.v2015;
                                                if (verMinorAsString.Length > 0)
                                                {
                                                    int verMinorFirstDigit = int.Parse(verMinorAsString.Substring(0, 1));
                                                    if (verMinorFirstDigit == 0)
                                                    {
                                                        ver = EVcrVer.v2015;
                                                    }
                                                    else if (verMinorFirstDigit == 1)
                                                    {
                                                        ver = EVcrVer.v2017;
                                                    }
                                                    else
                                                    {
                                                        ver = EVcrVer.v2019_or_newer;
                                                    }
                                                }
                                                return ver;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return EVcrVer.none;
        }

        /// <summary>
        /// Compiled once and shared; IgnoreCase tolerates casing differences in the dependency key
        /// names.
        /// </summary>
        static Regex regex = new Regex(@"VC,redist.x64,amd64,(?<ver_major>\d+?)\.(?<ver_minor>\d+?).+", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    }	// end of class
}

/*
 * Reports whether the Windows version is supported and gathers machine details. IsOsSupported maps
 * the version detected by EnvInfo.OperatingSystemVersion to supported, unsupported or unknown,
 * which DoCheck turns into success, failure or warning. DoCheck then builds doneDetails from the
 * computer name read through WMI, a description assembled from the OS version fields, and the text
 * from NetworkInfo.Print.
 */
using System;
using System.Windows;
using System.Management;
using System.Text;
using System.Collections.Generic;

namespace EnvChecker
{
    class CTaskSystem : CTask
	{
		public CTaskSystem(bool isNecessary)
			: base(isNecessary)
		{
			waitText = "Checking for Operating System Details. Please wait...";
		}

		/// <summary>
		/// Returns false for every listed release up to Windows Server 2008, true for Server 2008
		/// R2 and the listed later client and server releases, and null for any other OSVersion
		/// value.
		/// </summary>
		private bool? IsOsSupported(EnvInfo.OSVersionInfo os)
		{
			switch (os.OSVersion)
			{
				// Releases of 'Windows 95', 'Windows 98' and 'Windows Me' platforms.
				case EnvInfo.OSVersion.Win95:
				case EnvInfo.OSVersion.Win98:
				case EnvInfo.OSVersion.WinME:
				// Releases of the Windows NT and Windows 2000 family of operating systems.
				case EnvInfo.OSVersion.WinNT351:
				case EnvInfo.OSVersion.WinNT4:
				case EnvInfo.OSVersion.Win2000:
				case EnvInfo.OSVersion.WinXP:
				case EnvInfo.OSVersion.Win2003:
				case EnvInfo.OSVersion.WinXPx64:
				// Releases of Windows CE operating systems.
				case EnvInfo.OSVersion.WinCE:
					return false;
				// Releases for Windows Vista
				case EnvInfo.OSVersion.Vista:
					return false;
				// Releases of Windows 7
				case EnvInfo.OSVersion.Win7:
					return false;
				// Releases of Windows Server 2008
				case EnvInfo.OSVersion.Win2008:
					return false;
				// Releases of Windows Server 2008 R2
				case EnvInfo.OSVersion.Win2008R2:
					return true;
				// Releases of Windows 8
				case EnvInfo.OSVersion.Win8:
				// Releases of Windows 8.1
				case EnvInfo.OSVersion.Win8_1:
				// Releases of Windows 10
				case EnvInfo.OSVersion.Win10:
				// Releases of Windows 11
				case EnvInfo.OSVersion.Win11:
				// Releases of Windows Server 2012
				case EnvInfo.OSVersion.Win2012:
				// Releases of Windows Server 2012 R2
				case EnvInfo.OSVersion.Win2012R2:
				// Releases of Windows Server 2016
				case EnvInfo.OSVersion.Win2016:
				// Releases of Windows Server 2019
				case EnvInfo.OSVersion.Win2019:
                // Releases of Windows Server 2022
				case EnvInfo.OSVersion.Win2022:
                // Releases of Windows Server 2025
                case EnvInfo.OSVersion.Win2025:
                    return true;

                default:
					return null;
			}
		}

        public override void DoCheck()
		{
			try
			{
				EnvInfo.OSVersionInfo os = new EnvInfo.OperatingSystemVersion();
				bool? osSupported = IsOsSupported(os);
                // The result is set directly rather than through SetFailureResult, so isNecessary
                // has no effect on this check.
                if (osSupported != null)
                {
                    if (osSupported.Value)
                    {
                        doneTitle = "The operating system installed on your machine is supported by EBI";
                        result = CResult.success;
                    }
                    else
                    {
                        doneTitle = "The operating system installed on your machine is NOT supported by EBI";
                        result = CResult.failure;
                    }
                }
                else
                {
                    doneTitle = "Cannot determine whether the operating system is supported by EBI or not";
                    result = CResult.warning;
                }

				StringBuilder sb = new StringBuilder();

                // get additional PC information (computer name)
                using (ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                {
                    using (ManagementObjectCollection moc = mos.Get())
                    {
                        // Only the first Win32_OperatingSystem object is read, because of the
                        // break, and only its csname value goes into the details.
                        foreach (ManagementObject mo in moc)
                        {
                            string osName = mo["name"].ToString();
                            string version = mo["version"].ToString();
                            string computerName = mo["csname"].ToString();
                            string windir = mo["windowsdirectory"].ToString();
                            sb.Append(String.Format("Computer Name: {0}, ", computerName));
                            break;
                        } // foreach
                    } // using
                } // using

                // Suite, edition and type strings are each followed by a space only when
                // non-empty, so an empty suite and type with edition "Professional" give
                // "Professional x64".
                string osDescription = os.OSSuiteString;
                if (osDescription.Length > 0)
                {
                    osDescription += " ";
                }
                if (os.OSEditionString.Length > 0)
                {
                    osDescription += os.OSEditionString;
                    osDescription += " ";
                }
                if (os.OSTypeString.Length > 0)
                {
                    osDescription += os.OSTypeString;
                    osDescription += " ";
                }
                bool isX64 = (os.OSArchitecture == EnvInfo.OSArchitecture.x64);
                // Any architecture other than x64 is printed as "x32".
                osDescription += isX64 ? "x64" : "x32";
                // With OSVersionString "Windows 10" and VersionString "10.0", this appends
                // "Operating System: Windows 10 Professional x64 v10.0".
                sb.Append(String.Format("Operating System: {0} {1} v{2}", os.OSVersionString, osDescription, os.VersionString));
                // Service pack text is added only when the major number is above zero, e.g. "
                // Service Pack 1.0".
                if (os.OSServicePackMajor > 0)
                {
                    sb.Append(String.Format(" Service Pack {0}.{1}", os.OSServicePackMajor, os.OSServicePackMinor));
                }
                // The comma separates the OS text from the network text appended next; doneDetails
                // stays one line.
                sb.Append(", ");

                // get additional PC information (IP address)
                NetworkInfo ni = new NetworkInfo();
				sb.Append(ni.Print());

				doneDetails = sb.ToString();
			}
			catch (Exception exc)
			{
				// An error anywhere, including in the WMI query, replaces doneTitle with the
				// exception message and makes the result a failure even when the OS verdict was
				// already set.
				doneTitle = exc.Message;
				result = CResult.failure;
			}
		}

        public override List<DownloadItem> downloadItems
        {
            // Null: no download is offered for the operating system.
            get { return null; }
        }
    }
}

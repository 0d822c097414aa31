/*
 * Checks for .NET Framework 4.7.2 or newer through EnvInfoUtil.GetNetFwVersion, which yields null
 * when no such version is found. DoCheck must run before downloadItems is read, because only the
 * not-installed branch sets offerDownload and so makes a download link available.
 */
namespace EnvChecker
{
	class CTaskNetFW : CTask
	{
		/// <summary>
		/// Set only by the not-installed branch of DoCheck; an exception during the check leaves it
		/// false.
		/// </summary>
		private bool offerDownload;

		public CTaskNetFW()
			: base(true)
		{
			waitText = "Checking for Microsoft .NET Framework v4.7.2 or newer. Please wait...";
		}

        public override System.Collections.Generic.List<DownloadItem> downloadItems
        {
            get
            {
                // Null means nothing to offer, as after a successful check or before DoCheck runs.
                if (!offerDownload)
                    return null;

                EnvInfo.OperatingSystemVersion osVersion = new EnvInfo.OperatingSystemVersion();
                // Windows Server 2016 machines reporting release id 1709 get the 4.7.2 installer;
                // every other system, including 2016 with another or unknown release id, falls
                // through to 4.8.
                if (osVersion.OSVersion == EnvInfo.OSVersion.Win2016)
                {
                    EnvInfo.WindowsReleaseId wri = EnvInfo.EnvInfoUtil.DetectWindowsReleaseId();
                    if (wri != null)
                    {
                        if (wri.asInt != null && wri.asInt.Value == 1709)
                        {
                            return new System.Collections.Generic.List<DownloadItem>
                            {
                                new DownloadItem("Microsoft .NET Framework 4.7.2", "https://dotnet.microsoft.com/download/dotnet-framework/net472")
                            };
                        }
                    }
                }
                return new System.Collections.Generic.List<DownloadItem>
                {
                    new DownloadItem("Microsoft .NET Framework 4.8", "https://dotnet.microsoft.com/download/dotnet-framework/net48")
                };
            }
        }

		public override void DoCheck()
		{
			try
			{
                 var netFwVersion = EnvInfo.EnvInfoUtil.GetNetFwVersion();
                if (netFwVersion != null)
                {
                    doneTitle = "Microsoft .NET Framework v4.7.2 or newer is installed on your machine.";
                    doneDetails = "Installed version of Microsoft .NET Framework: " + netFwVersion.displayVer;
                    result = CResult.success;
                }
                else
                {
					doneTitle = "Microsoft .NET Framework v4.7.2 or newer is not installed on your machine. This is a must have prerequisite for EBI.";
					// The base is built with isNecessary true and result is set directly here, so
					// a missing framework is a failure, never a warning.
					result = CResult.failure;
					offerDownload = true;
				}
			}
			catch (System.Exception exc)
			{
				doneTitle = string.Format("Error checking for the Microsoft .NET Framework v4.7.2 or newer: {0}. \r\nThis is a must have prerequisite for EBI.", exc.Message);
				result = CResult.failure;
			}
		}
	}
}

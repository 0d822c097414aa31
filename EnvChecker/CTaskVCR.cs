/*
 * Checks for VCR 2015 or newer, a check that applies only to 64-bit systems. DoCheck first tests
 * the OS architecture, then asks DetectVCR.Detect2015_19_x64 for the installed version and maps it
 * to details text. When nothing is found, it sets offerDownload, which makes downloadItems return
 * a download entry chosen by OS version.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EnvInfo;

namespace EnvChecker
{
    class CTaskVCR : CTask
    {
        /// <summary>
        /// Set only by DoCheck when no VCR is detected on a 64-bit system; read by downloadItems.
        /// </summary>
        private bool offerDownload;
        public CTaskVCR() :base(true)
        {
            waitText = "Checking for VCR 2015 or newer. Please wait...";
        }

        public override List<DownloadItem> downloadItems
        {
            get
            {
                if (!offerDownload)
                {
                    return null;
                }
                else
                {
                    // Win8, Win2008R2 and Win2012 get the 2015-only package; every other OS
                    // version gets the 2015-2019 bundle.
                    OSVersionInfo winVersion = new OperatingSystemVersion();
                    if (winVersion.OSVersion == OSVersion.Win8
                        || winVersion.OSVersion == OSVersion.Win2008R2
                        || winVersion.OSVersion == OSVersion.Win2012)
                    {
                        return new List<DownloadItem>(new DownloadItem[] {         
                            new DownloadItem("VCR 2015",
                                "https://www.microsoft.com/en-us/download/details.aspx?id=48145")});
                    }
                    return new List<DownloadItem>(new DownloadItem[] {
                                new DownloadItem("VCR 2015-2019 bundle",
                                    "https://aka.ms/vs/16/release/vc_redist.x64.exe")});
                }
            }
        }

        public override void DoCheck()
        {
            try
            {
 
                // Any architecture other than x64 ends with a warning before detection runs, so
                // offerDownload stays false and no download is listed.
                if (EnvInfo.OperatingSystemVersion.Current.OSArchitecture != OSArchitecture.x64)
                {
                    doneTitle = "This is not a 64-bit Operating System.";
                    doneDetails = "You will not be able to use Machine Learning.";
                    result = CTask.CResult.warning;
                }
                else
                {
                    EVcrVer eVcrVer = new DetectVCR().Detect2015_19_x64();
                    // A missing VCR is a warning, not a failure, and it enables the download
                    // offer.
                    if (eVcrVer == EVcrVer.none)
                    {
                        doneTitle = "VCR 2015 or newer is NOT installed on your machine.";
                        doneDetails += "Consider installing Visual C++ Redistributable 2015 or newer in order to be able to make use of Machine Learning";
                        result = CTask.CResult.warning;
                        offerDownload = true;
                    }
                    else
                    {
                        doneTitle = "VCR 2015 or newer is installed on your machine.";
                        doneDetails = "Installed version of VCR: ";
                        // An EVcrVer value other than the three listed leaves the details ending
                        // at "Installed version of VCR: " while still reporting success.
                        if (eVcrVer == EVcrVer.v2015)
                        {
                            doneDetails += "2015";
                        }
                        else if (eVcrVer == EVcrVer.v2017)
                        {
                            doneDetails += "2017";
                        }
                        else if (eVcrVer == EVcrVer.v2019_or_newer)
                        {
                            doneDetails += "2019 or newer";
                        }
                        result = CTask.CResult.success;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors also give a warning, with the exception message in the title and
                // doneDetails left as it was.
                doneTitle = string.Format("Error checking for the Visual C++ Redistributable 2015 or newer: {0}.", ex.Message);
                result = CTask.CResult.warning;
            }
        }
    }
}

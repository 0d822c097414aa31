/*
 * Detects installed Excel versions and decides whether one of them is usable, possibly only with
 * the Office Compatibility Pack. DoCheck runs a file-version pass over the executables from
 * GetOfficeAppPaths and then a registry pass through EnvInfoUtil.GetLocalExcelInfoFromReg. Both
 * passes feed namesFound, found and bNeedsCompatPack. The Compatibility Pack check runs only when
 * 2003 SP3 is the sole compatible hit; if the pack is absent, found is cleared and
 * offerCompatibilityPackDownload makes downloadItems offer it. hasExcel2007 records a major
 * version 12 install for callers of HasExcel2007.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace EnvChecker
{
    class CTaskExcel : CTaskOfficeComponent
    {
        /// <summary>
        /// Set only when the file-version pass sees major version 12; exposed through HasExcel2007.
        /// </summary>
        private bool hasExcel2007;
        /// <summary>
        /// Set by DoCheck when the only compatible version needs the Compatibility Pack and
        /// CheckForCompatibilityPack reports it absent; downloadItems reads it.
        /// </summary>
        private bool offerCompatibilityPackDownload;
        public bool HasExcel2007()
        {
            return this.hasExcel2007;
        }
        public CTaskExcel()
            : base(false)
        {
            waitText = "Checking for Microsoft Excel Installation. Please wait...";
        }

        /// <summary>
        /// Returns null unless the last DoCheck asked for the Compatibility Pack download.
        /// </summary>
        public override List<DownloadItem> downloadItems
        {
            get
            {
                if (this.offerCompatibilityPackDownload)
                {
                    return new List<DownloadItem>(new DownloadItem[] {        
                        new DownloadItem("Microsoft Office Compatibility Pack SP2",
                            "http://www.microsoft.com/downloads/details.aspx?familyid=941B3470-3AE9-4AEE-8F43-C6BB74CD1466"),
				});
                }
                else
                    return null;
            }
        }

        public override void DoCheck()
        {
            List<string> namesFound = new List<string>();
            bool found = false;
            // Starts true and is cleared by any version of 12 or above, so it stays true only when
            // 2003 SP3 is the sole compatible install.
            bool bNeedsCompatPack = true;
            try
            {
                List<string> installedAppPaths = GetOfficeAppPaths("Excel.Application");
                foreach (string path in installedAppPaths)
                {
                    try
                    {
                        string verStr = GetFileVersion(path);

                        // Only the major part before the first dot picks the branch; for example,
                        // 11.0.8169.0 gives 11.
                        int ver = int.Parse(verStr.Split(new char[] { '.' })[0]);

                        // For majors 9, 10 and 11 the full version is compared with a service-pack
                        // threshold through IsVersionEqualOrNewer; only 11 can set found, and only
                        // at or above 11.0.8169.0.
                        if (ver == 9)
                        {
                            if (IsVersionEqualOrNewer(verStr, "9.0.0.8971")) // Excel 2000 SP3 - correct version: 9.0.0.8971?
                                namesFound.Add("Excel 2000 SP3 or newer");
                            else
                                namesFound.Add("Excel 2000 older than SP3");
                        }
                        else if (ver == 10)
                        {
                            if (IsVersionEqualOrNewer(verStr, "10.0.6845.0")) // Excel XP SP3 - correct version 10.0.6845
                                namesFound.Add("Excel XP SP3 or newer");
                            else
                                namesFound.Add("Excel XP older than SP3");
                        }
                        else if (ver == 11)
                        {
                            if (IsVersionEqualOrNewer(verStr, "11.0.8169.0")) // Excel 2003 SP3 - correct version 11.0.8169
                            {
                                namesFound.Add("Excel 2003 SP3 or newer");
                                found = true;
                            }
                            else
                                namesFound.Add("Excel 2003 older than SP3");
                        }
                        else if (ver == 12)
                        {
                            // Version 12 counts as compatible without the pack, and it is the only
                            // place hasExcel2007 is set.
                            namesFound.Add("Excel 2007");
                            found = true;
                            bNeedsCompatPack = false;
                            this.hasExcel2007 = true;
                        }
                        else if (ver == 13 || ver == 14)
                        {
                            namesFound.Add("Excel 2010");
                            found = true;
                            bNeedsCompatPack = false;
                        }
                        else if (ver == 15)
                        {
                            namesFound.Add("Excel 2013");
                            found = true;
                            bNeedsCompatPack = false;
                        }
                        else if (ver >= 16) // Excel 2016 / 2019 / 2021 / 365
                        {
                            namesFound.Add("Excel 2016/2019/2021+/365");
                            found = true;
                            bNeedsCompatPack = false;
                        }
                    }
                    catch
                    {
                    }
                }
                // A failure in the registry read is swallowed, keeping the file-version results.
                try
                {
                    int ver;
                    bool bIsC2R;
                    bool? bIsApp64Bits;
                    if (EnvInfo.EnvInfoUtil.GetLocalExcelInfoFromReg(out ver, out bIsC2R, out bIsApp64Bits))
                    {
                        // Registry versions below 13 are ignored, so this pass never produces a
                        // 2003 or 2007 entry and never sets hasExcel2007.
                        if (ver >= 13)
                        {
                            found = true;
                            bNeedsCompatPack = false;
                            string strVer;
                            if (ver == 13 || ver == 14)
                            {
                                strVer = "Excel 2010";
                            }
                            else if (ver == 15)
                            {
                                strVer = "Excel 2013";
                            }
                            else
                            {
                                // Every registry version from 16 upward gets the same combined
                                // label as the file pass, so the Remove below finds a matching
                                // entry.
                                strVer = "Excel 2016/2019/2021+/365";
                            }
                            // Removing the plain name first keeps one entry per install when the
                            // bitness suffix is added, for example "Excel 2013 (32-bit)" instead
                            // of that plus "Excel 2013".
                            if (namesFound.Contains(strVer))
                            {
                                namesFound.Remove(strVer);
                            }
                            if (bIsApp64Bits != null)
                            {
                                strVer = string.Format("{0} ({1}-bit)", strVer, bIsApp64Bits.Value ? "64" : "32");
                            }
                            namesFound.Add(strVer);
                        }
                    }
                }
                catch
                {
                }
                if (found)
                {
                    // This branch runs only when found came from 2003 SP3 alone, and the pack
                    // check is given the same executable paths.
                    if (bNeedsCompatPack)
                    {
                        if (!CheckForCompatibilityPack(installedAppPaths))
                        {
                            // Clearing found turns an otherwise compatible result into the
                            // compatibility-pack failure message below.
                            found = false;
                            offerCompatibilityPackDownload = true;
                        }
                    }
                    if (found)
                    {
                        string strUndetected = null;
                        if (strUndetected != null)
                        {
                            doneTitle = strUndetected;
                            SetFailureResult();
                        }
                        else
                        {
                            doneTitle = "A compatible version of Microsoft Excel has been found installed on your machine.";
                            result = CTask.CResult.success;
                        }
                    }
                    else
                    {
                        doneTitle = "A compatible version of Microsoft Excel has been found installed on your machine, but it requires 'Microsoft Office Compatibility Pack', which is not present.\r\nYou may use Excel installed on another machine on the intranet.";
                        SetFailureResult();
                    }
                }
                else
                {
                    // When nothing compatible was found, any 2003 entry must be the older-than-SP3
                    // one, since SP3 would have set found; that entry selects the service-pack
                    // message.
                    if (IsExcel2003Installed(namesFound))
                    {
                        doneTitle = "A compatible version of Microsoft Excel has been found installed on your machine, but it requires 'Office 2003 Service Pack 3 (SP3)', which is not present.\r\nYou may use Excel installed on another machine on the intranet.";
                    }
                    else
                    {
                        doneTitle = "No Microsoft Excel version seem to be installed on your machine.";
                    }
                    SetFailureResult();
                }
                // With no names, doneDetails is left untouched; one name gives a single line and
                // several give a numbered list, one per line.
                if (namesFound.Count > 0)
                {
                    if (namesFound.Count == 1)
                    {
                        doneDetails = string.Format("The following MS Excel version is installed: {0}\r\n", namesFound[0]);
                    }
                    else
                    {
                        System.Text.StringBuilder sb = new System.Text.StringBuilder("The following MS Excel versions are installed:\r\n");
                        for (int i = 0; i < namesFound.Count; i++)
                            sb.Append(string.Format("{0}. {1}\r\n", i + 1, namesFound[i]));
                        doneDetails = sb.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                doneTitle = string.Format("Error occurred during the checking of Microsoft Excel installation on your machine: {0}", ex.Message);
                SetFailureResult();
            }
        }

        /// <summary>
        /// Matches by substring, so both "Excel 2003 SP3 or newer" and "Excel 2003 older than SP3"
        /// count; a null list or null entries give false.
        /// </summary>
        bool IsExcel2003Installed(List<string> namesFound)
        {
            if (namesFound != null)
                for(int i = 0; i < namesFound.Count; i++)
                {
                    if (namesFound[i] != null && namesFound[i].Contains("Excel 2003"))
                        return true;
                }
            return false;
        }
    }
}

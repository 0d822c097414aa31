/*
 * Detects installed Access versions from two sources and reports them as one check task. DoCheck
 * first maps the major file version of each executable returned by GetOfficeAppPaths to a display
 * name. It then reads the registry through EnvInfoUtil.GetLocalAccessInfoFromReg and replaces the
 * matching name with one that carries the bitness. Only major versions 11 and above count as
 * compatible; 9 and 10 are listed in the details but leave found false. The collected names become
 * doneDetails, while found decides between success and SetFailureResult.
 */
using System;
using System.Collections.Generic;

namespace EnvChecker
{
    class CTaskAccess : CTaskOfficeComponent
    {
        public CTaskAccess() : base(false)
        {
            waitText = "Checking for Microsoft Access Installation. Please wait...";
        }

        /// <summary>
        /// No download is offered for this check.
        /// </summary>
        public override List<DownloadItem> downloadItems
        {
            get
            {
                return null;
            }
        }

        public override void DoCheck()
        {
            // namesFound collects display names from both detection passes and becomes the details
            // text; found is set only by versions treated as compatible.
            List<string> namesFound = new List<string>();
            bool found = false;
            try
            {
                List<string> installedAppPaths = GetOfficeAppPaths("Access.Application");
                foreach (string path in installedAppPaths)
                {
                    // Each path is handled on its own, so a file whose version cannot be read or
                    // parsed is skipped without affecting the other paths.
                    try
                    {
                        string verStr = GetFileVersion(path);
                        // Only the part before the first dot is used: a version string such as
                        // 16.0.1234.1000 gives 16.
                        int ver = int.Parse(verStr.Split(new char[] { '.' })[0]);
                        // Major versions 9 and 10 are named but do not set found, so a machine
                        // with only those versions reports failure while still listing them in the
                        // details.
                        if (ver == 9)
                        {
                            namesFound.Add("Access 2000");
                        }
                        else if (ver == 10)
                        {
                            namesFound.Add("Access XP");
                        }
                        else if (ver == 11)
                        {
                            namesFound.Add("Access 2003");
                            found = true;
                        }
                        else if (ver == 12)
                        {
                            namesFound.Add("Access 2007");
                            found = true;
                        }
                        else if (ver == 13 || ver == 14)
                        {
                            namesFound.Add("Access 2010");
                            found = true;
                        }
                        else if (ver == 15)
                        {
                            namesFound.Add("Access 2013");
                            found = true;
                        }
                        else if (ver == 16)
                        {
                            namesFound.Add("Access 2016");
                            found = true;
                        }
                        else if (ver == 17)
                        {
                            namesFound.Add("Access 2019");
                            found = true;
                        }
                        else if (ver >= 18)
                        {
                            namesFound.Add("Access 2019 or newer");
                            found = true;
                        }
                    }
                    catch
                    {
                    }
                }
                // A failure in the registry read is swallowed, which leaves the results of the
                // file-version pass unchanged.
                try
                {
                    int ver;
                    bool bIsC2R;
                    bool? bIsApp64Bits;
                    if (EnvInfo.EnvInfoUtil.GetLocalAccessInfoFromReg(out ver, out bIsC2R, out bIsApp64Bits))
                    {
                        // Registry versions below 13 are ignored entirely: they neither set found
                        // nor add a name.
                        if (ver >= 13)
                        {
                            found = true;
                            string strVer;
                            if (ver == 13 || ver == 14)
                            {
                                strVer = "Access 2010";
                            }
                            else if (ver == 15)
                            {
                                strVer = "Access 2013";
                            }
                            else if (ver == 16)
                            {
                                strVer = "Access 2016";
                            }
                            else if (ver == 17)
                            {
                                strVer = "Access 2019";
                            }
                            else
                            {
                                strVer = "Access 2019 or newer";
                            }
                            // Removing the plain name first keeps the list from holding both
                            // "Access 2016" and "Access 2016 (64-bit)" for one install; if the
                            // file pass did not find that version, the registry name is simply
                            // added.
                            if (namesFound.Contains(strVer))
                            {
                                namesFound.Remove(strVer);
                            }
                            // Bitness is appended only when the registry reported it, giving for
                            // example "Access 2016 (64-bit)"; a null leaves the plain name.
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
                // found can come from either pass, so a registry hit alone is enough for success.
                if (found)
                {
                    doneTitle = "A compatible version of Microsoft Access has been found installed on your machine.";
                    result = CTask.CResult.success;
                }
                else
                {
                    doneTitle = "No Microsoft Access version seem to be installed on your machine. You will not be able to run MS Access macros using EBI.";
                    SetFailureResult();
                }
                // With no names found, doneDetails is left untouched. One name gives a single
                // line, and several give a numbered list such as "1. Access 2010" followed by "2.
                // Access 2016 (32-bit)".
                if (namesFound.Count > 0)
                {
                    if (namesFound.Count == 1)
                    {
                        doneDetails = string.Format("The following MS Access version is installed: {0}\r\n", namesFound[0]);
                    }
                    else
                    {
                        System.Text.StringBuilder sb = new System.Text.StringBuilder("The following MS Access versions are installed:\r\n");
                        for (int i = 0; i < namesFound.Count; i++)
                            sb.Append(string.Format("{0}. {1}\r\n", i + 1, namesFound[i]));
                        doneDetails = sb.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only exceptions raised outside the two inner try blocks reach this handler, for
                // example one thrown by GetOfficeAppPaths.
                doneTitle = "Error occurred during the checking of Microsoft Access installation on your machine: " + ex.Message;
                SetFailureResult();
            }
        }
    }
}

using System;
using System.IO;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace EnvChecker
{
    abstract class CTaskOfficeComponent : CTask
	{
		public CTaskOfficeComponent(bool isNecessary)
			: base(isNecessary)
		{ }

		protected List<string> GetOfficeAppPaths(string progID)
		{
			// Opens the local HKEY_LOCAL_MACHINE. If the key cannot be opened the method returns
			// null, not an empty list, so callers must handle both.
			using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
			{
				if (baseKey != null)
				{
                    List<string> clsids = new List<string>();

					// there are multiple clsids present for each application
					// for example: for Microsoft Office Excel you'll find Excel.Application.9 up to Excel.Application.15 for Office versions from 2000 to 2013
					// we need to find at least one of them to identify the path to the Office installation
					for (int i = 9; i < 20; i++)
					{ 
                        // SOFTWARE\\Classes\\Excel.Application.12\\CLSID
                        string findClsid = String.Format("SOFTWARE\\Classes\\{0}.{1}\\CLSID", progID, i);
						using (RegistryKey findKey = baseKey.OpenSubKey(findClsid, RegistryKeyPermissionCheck.ReadSubTree)) 
						{
							if (findKey != null)
							{
								object val = findKey.GetValue(null);
								if (val != null)
								{
									// {000209FF-0000-0000-C000-000000000046}
									string clsid = val.ToString();
									// Several versioned ProgIDs can point at the same CLSID;
									// duplicates are skipped so each executable is probed once.
									if (clsids.IndexOf(clsid) < 0)
										clsids.Add(clsid);
								}
							}
						}
					}

					List<string> found = new List<string>();

					foreach (string clsid in clsids)
					{
						// try the default location
						// SOFTWARE\\Classes\\CLSID\\{000209FF-0000-0000-C000-000000000046}\\LocalServer32
						string localServerKey = String.Format("SOFTWARE\\Classes\\CLSID\\{0}\\LocalServer32", clsid);
						// The native view is tried first, and Wow6432Node only when it yields no
						// existing file, so one CLSID adds at most one path.
						string ret = GetAppPath(baseKey, localServerKey);
						if (ret == null)
						{
							// if none found look in the Wow6432Node location
							// SOFTWARE\\Classes\\Wow6432Node\\CLSID\\{000209FF-0000-0000-C000-000000000046}\\LocalServer32
							string wow6432LocalServerKey = String.Format("SOFTWARE\\Classes\\Wow6432Node\\CLSID\\{0}\\LocalServer32", clsid);
							ret = GetAppPath(baseKey, wow6432LocalServerKey);
						}

						if (ret != null)
							found.Add(ret);
					}

					return found;
				}
			}

			return null;
		}


		/// <param name="baseKey">Registry key representing the base key you wish to search. Typically HKEY_LOCAL_MACHINE.</param>
		/// <param name="key">The key contains the full path to the Office application executable and possibly a command line flag, for example "C:\\Program Files\\Microsoft Office\\OFFICE11\\EXCEL.EXE /automation -Embedding".</param>
		/// <returns>Returns the path to the Office application or null if the Office application was not found</returns>
		private string GetAppPath(RegistryKey baseKey, string key)
		{
			using (RegistryKey subKey = baseKey.OpenSubKey(key, RegistryKeyPermissionCheck.ReadSubTree))
			{
				if (subKey != null)
				{
					object rawOfficeFilePath = subKey.GetValue(null);
					if (rawOfficeFilePath != null)
					{
						// expand 8.3 paths (eg PROGRA~1)
						string officeFilePath = rawOfficeFilePath.ToString();
						// GetFullPath also throws on malformed paths; the exception is not caught
						// here and reaches the caller.
						string fullOfficeFilePath = Path.GetFullPath(GetExeFilePath(officeFilePath));
						// check if it really exists
						if (File.Exists(fullOfficeFilePath))
							return fullOfficeFilePath;
					}
				}
			}

			return null;
		}

		/// <param name="pathWithArguments">The path to the Office application may contain command line arguments, eg '"c:\Program Files\Microsoft Office\OFFICE11\EXCEL.EXE" /automation'.</param>
		/// <returns>Returns the path without the command line arguments</returns>
		internal static string GetExeFilePath(string pathWithArguments)
		{
			string exeExtension = ".exe";

			// Everything after the first ".exe" is cut off, so "\"C:\\...\\EXCEL.EXE\"
			// /automation" becomes "C:\\...\\EXCEL.EXE" once the leading quote is trimmed. A value
			// without ".exe" is returned unchanged.
			int pos = pathWithArguments.IndexOf(exeExtension, StringComparison.InvariantCultureIgnoreCase);
			if (pos < 0)
				return pathWithArguments;

			return pathWithArguments.Substring(0, pos + exeExtension.Length).TrimStart('"');
		}

		/// <summary>
		/// Compares dot-separated numeric parts left to right. Only the common prefix is compared,
		/// so "12.0" against "12.0.4518" counts as equal or newer. Any non-numeric part makes the
		/// result false.
		/// </summary>
		protected bool IsVersionEqualOrNewer(string version, string newVersion)
		{
			try
			{
				string[] vers = version.Split(new char[] { '.' });
				string[] newVers = newVersion.Split(new char[] { '.' });

				for (int i = 0; i < Math.Min(vers.Length, newVers.Length); i++)
				{
					int v = Int32.Parse(vers[i]);
					int newV = Int32.Parse(newVers[i]);

					if (v < newV)
						return false;
					if (v > newV)
						return true;
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		protected bool CheckForCompatibilityPack(List<string> paths)
		{
			try
			{
                foreach (string path in paths)
                {
					// this will find office2007 in any office version above 2007 
					string appDir = Path.GetDirectoryName(path);
					DirectoryInfo officeDir = new DirectoryInfo(appDir);
					if (officeDir != null && officeDir.Exists)
					{
						// Looks for an Office12 folder beside the found application's folder, e.g.
						// "...\\Office15\\EXCEL.EXE" leads to "...\\Office12\\excelcnv.exe".
						if (File.Exists(officeDir.Parent.FullName + "\\Office12\\excelcnv.exe"))
							return true;
					}
				}

                // this check is here for 100% sure check, because above check sometimes fails

                // check for Office 2007 - 32-bit platform
                string programFilesPlatform86 = Environment.GetEnvironmentVariable("ProgramFiles");
                if (programFilesPlatform86 != null && File.Exists(string.Format(@"{0}\Microsoft Office\Office12\excelcnv.exe", programFilesPlatform86)) == true)
                    return true;
                // check for Office 2007 - 64-bit platform
                string programFilesPlatformx64 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                if (programFilesPlatformx64 != null && File.Exists(string.Format(@"{0}\Microsoft Office\Office12\excelcnv.exe", programFilesPlatformx64)) == true)
                    return true;
            }
			catch
			{ }
			return false;
		}

		protected string GetFileVersion(string filePath)
		{
			try
			{
				int handle;

				// A size of zero means the file has no version resource or could not be read.
				int lenFileInfo = Win32Imports.GetFileVersionInfoSize(filePath, out handle);
				if (lenFileInfo == 0)
					return null;

				byte[] dataBuffer = new byte[lenFileInfo];
				if (!Win32Imports.GetFileVersionInfo(filePath, handle, lenFileInfo, dataBuffer))
					return null;

				unsafe
				{
					short* pVal = null;
					uint len = 0;
					if (!Win32Imports.VerQueryValue(dataBuffer, @"\VarFileInfo\Translation", out pVal, out len))
						return null;

					// Read the product version info
					string name = @"\StringFileInfo\" + (*pVal).ToString("X4") + (pVal[1]).ToString("X4") + @"\ProductVersion";
                    IntPtr outPointer = IntPtr.Zero;
                    if (!Win32Imports.VerQueryValue(dataBuffer, name, out outPointer, out len))
						return null;
                    return Marshal.PtrToStringAnsi(outPointer);
				}
			}
			catch
			{ }
            return null;
		}
	}
}

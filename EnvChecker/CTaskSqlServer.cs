/*
 * Two checks for SQL Server. CTaskSqlServerLocal reads the InstalledInstances registry value from
 * both the 64-bit and 32-bit views and turns each name into a SqlServerLocal display name.
 * CTaskSqlServerRemote instead asks SqlDataSourceEnumerator for instances visible on the network,
 * wraps each row in a SqlServerInstance, drops ones older than major version 9, and splits the
 * rest into local and remote by comparing the server name with this machine's name. Both put a
 * one-line verdict in doneTitle and a list of instance names in doneDetails.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;

namespace EnvChecker
{
	class SqlServerLocal
	{
		public string version;

		public string name { get; private set; }

		/// <summary>
		/// The default instance name MSSQLSERVER maps to the bare machine name; any other instance,
		/// e.g. SQLEXPRESS on PC1, becomes "PC1\SQLEXPRESS".
		/// </summary>
		public SqlServerLocal(string server)
		{
			if (server == "MSSQLSERVER")
				name = System.Environment.MachineName;
			else
				name = System.Environment.MachineName + "\\" + server;
		}

		/// <summary>
		/// Appends the version in parentheses only when version is non-empty; otherwise returns the
		/// bare name.
		/// </summary>
		public string Print()
		{
			if (string.IsNullOrEmpty(version))
				return name;
			return string.Format("{0} ({1})", name, version);
		}
	}

	class CTaskSqlServerLocal : CTask
	{
		public CTaskSqlServerLocal(bool isNecessary)
			: base(isNecessary)
		{
			waitText = "Checking for Microsoft SQL Server installation. Please wait...";
		} // CTaskSqlServerLocal

		public override List<DownloadItem> downloadItems
		{
			get
			{
				return new List<DownloadItem>
				{
					new DownloadItem("Microsoft SQL Server Express Edition", "http://www.microsoft.com/express/Database/")
				};
			} // get
		} // downloadItems

		#region DoCheck methods

		/// <summary>
		/// Instances from the 64-bit view come first, then the 32-bit view; a name present in both
		/// views appears twice in the result.
		/// </summary>
		public static List<SqlServerLocal> GetLocalSqlServerInstanceNames()
		{
			// read the installed instances from both the 64-bit and the 32-bit registry views

			RegistryValueDataReader rdr = new RegistryValueDataReader();

			string[] srvNames64 = rdr.ReadRegistryValueData(RegistryHiveWow.Wow64, Registry.LocalMachine, @"SOFTWARE\Microsoft\Microsoft SQL Server", @"InstalledInstances");
			string[] srvNames32 = rdr.ReadRegistryValueData(RegistryHiveWow.Wow6432, Registry.LocalMachine, @"SOFTWARE\Microsoft\Microsoft SQL Server", @"InstalledInstances");

			List<SqlServerLocal> result = new List<SqlServerLocal>();

			foreach (string srvName in srvNames64)
				result.Add(new SqlServerLocal(srvName));

			foreach (string srvName in srvNames32)
				result.Add(new SqlServerLocal(srvName));

			return result;
		}

		public override void DoCheck()
		{
			try
			{
				List<SqlServerLocal> availableSQLServerLocal = GetLocalSqlServerInstanceNames();
				// An empty list, meaning neither registry view named an instance, leads to the
				// not-installed message.
				if (availableSQLServerLocal != null && availableSQLServerLocal.Count > 0)
				{
					StringBuilder sb = new StringBuilder();
					// One instance prints as a single indented line; several are numbered from 1,
					// e.g. " 1. PC1" and " 2. PC1\SQLEXPRESS".
					if (availableSQLServerLocal.Count == 1)
					{
						sb.AppendLine("Local SQL Server instance name is:");
						sb.AppendLine(string.Format(" {0}", availableSQLServerLocal[0].Print()));
					}
					else
					{
						sb.AppendLine("Multiple local instances of SQL Server detected:");
						for (int i = 0; i < availableSQLServerLocal.Count; i++)
							sb.AppendLine(string.Format(" {0}. {1}", i + 1, availableSQLServerLocal[i].Print()));
					}

					doneTitle = "Microsoft SQL Server is installed on your machine.";
					doneDetails = sb.ToString();
					// Success is set directly, while both other outcomes go through
					// SetFailureResult and so depend on isNecessary.
					result = CResult.success;
				}
				else
				{
					doneTitle = "Microsoft SQL Server is not installed on your machine. You must install Microsoft SQL Server to be able to use Enhanced BI.";
					SetFailureResult();
				}
			}
			catch (Exception exc)
			{
				doneTitle = "Error occurred during the checking of Microsoft SQL Server installation on your machine: " + exc.Message;
				// The stack trace goes into doneDetails, so the shown details carry the full error
				// location.
				doneDetails = exc.StackTrace;
				SetFailureResult();
			}
		}
		#endregion
	} // CTaskSqlServerLocal


	class SqlServerInstance
	{
		public string version;

		public string name { get; private set; }
		public string server { get; private set; }
		public string instance { get; private set; }
		public bool isLocal { get; private set; }

		/// <summary>
		/// name joins server and instance with a backslash only when instance is non-empty; isLocal
		/// uses a case-sensitive comparison with the machine name, so "pc1" and "PC1" differ.
		/// </summary>
		public SqlServerInstance(string server, string instance, string version)
		{
			this.server = server;
			this.instance = instance;
			this.version = version;
			if (instance.Length > 0)
				name = server + "\\" + instance;
			else
				name = server;
			isLocal = server == System.Environment.MachineName;
		}

		/// <summary>
		/// Parses the part before the first dot, e.g. "10.50.1600.1" gives 10; null, empty or
		/// non-numeric versions give null.
		/// </summary>
		public int? GetMajorVersion()
		{
			if (version != null)
			{
				string[] versions = version.Split(new char[] { '.' });
				int ver;
				if (versions.Length > 0 && Int32.TryParse(versions[0], out ver))
					return ver;
			}
			return null;
		}

		public string Print()
		{
			if (String.IsNullOrEmpty(version))
				return name;
			return string.Format("{0} ({1})", name, version);
		}
	}

	class CTaskSqlServerRemote : CTask
	{
		public CTaskSqlServerRemote(bool isNecessary)
			: base(isNecessary)
		{
			waitText = "Checking for Microsoft SQL Server installation. Please wait...";
		}

        public override List<DownloadItem> downloadItems
        {
            get
            {
                return new List<DownloadItem>
                    {
                            new DownloadItem("Microsoft SQL Server Express Edition", 
                                "http://www.microsoft.com/express/Database/")
                    };
            } // get
        } // downloadItems

        #region DoCheck methods
        private static List<SqlServerInstance> GetAvailableInstances()
		{
			// GetDataSources enumerates SQL Server instances visible on the local network and
			// returns them as a DataTable with ServerName, InstanceName and Version columns, among
			// others.
			SqlDataSourceEnumerator instance = SqlDataSourceEnumerator.Instance;
			DataTable dataSources = instance.GetDataSources();

            List<SqlServerInstance> srvInstances = new List<SqlServerInstance>();
            foreach (DataRow row in dataSources.Rows)
            {
                string srv = row["ServerName"].ToString();
                string inst = row["InstanceName"].ToString();
                string ver = row["Version"].ToString();
                SqlServerInstance srvInst = new SqlServerInstance(srv, inst, ver);
				// check for version unavailable
                int? major = srvInst.GetMajorVersion();
                // Instances whose major version cannot be read are kept; those below 9, e.g.
                // "8.00.194", are dropped.
                if (major == null || major >= 9)
                    srvInstances.Add(srvInst);
			} // foreach

            return srvInstances;
		}

		public override void DoCheck()
		{
			try
			{
				List<SqlServerInstance> sAvailable = GetAvailableInstances();
				if (sAvailable != null && sAvailable.Count > 0)
				{
					List<string> sRemote = new List<string>();
					List<string> sLocal = new List<string>();
					foreach (SqlServerInstance sInstance in sAvailable)
					{
						// Each instance lands in exactly one of the two lists, so any non-empty
						// sAvailable yields at least one section below.
						if (sInstance.isLocal)
							sLocal.Add(sInstance.Print());
						else
							sRemote.Add(sInstance.Print());
					}

					if (sLocal.Count > 0 || sRemote.Count > 0)
					{
						StringBuilder sb = new StringBuilder();
						if (sLocal.Count > 0)
						{
							if (sLocal.Count == 1)
							{
								sb.AppendLine("Local SQL Server instance name is:");
								sb.AppendLine(string.Format(" {0}", sLocal[0]));
							}
							else
							{
								sb.AppendLine("Multiple local instances of SQL Server detected:");
								for (int i = 0; i < sLocal.Count; i++)
									sb.AppendLine(string.Format(" {0}. {1}", i + 1, sLocal[i]));
							}
						}
						if (sRemote.Count > 0)
						{
							if (sRemote.Count == 1)
							{
								sb.AppendLine("Remote SQL Server instance name is:");
								sb.AppendLine(string.Format(" {0}", sRemote[0]));
							}
							else
							{
								sb.AppendLine("Multiple remote instances of SQL Server detected:");
								for (int i = 0; i < sRemote.Count; i++)
									sb.AppendLine(string.Format(" {0}. {1}", i + 1, sRemote[i]));
							}
						}

						// doneTitle speaks of a local install whenever any local instance exists,
						// even if remote ones were found too.
						if (sLocal.Count > 0)
						{
							doneTitle = "Microsoft SQL Server is installed on your machine.";
						}
						else
						{
							doneTitle = "Remote Microsoft SQL Server instances are available.";
						}
						doneDetails = sb.ToString();
						result = CResult.success;
						// Returning here skips the not-installed message below, which is reached
						// only when no instance of version 9 or newer, or of unknown version, was
						// listed.
						return;
					}
				}

				doneTitle = "Microsoft SQL Server is not installed on your machine and there are no Microsoft SQL Server instances available in the local network. You must install Microsoft SQL Server to be able to use EBI.";
				SetFailureResult();
			}
			catch (Exception exc)
			{
				doneTitle = "Error occurred during the checking of Microsoft SQL Server installation on your machine: " + exc.Message;
				doneDetails = exc.StackTrace;
				SetFailureResult();
			}
		}
        #endregion
    } // CTaskSqlServerRemote
} // EnvChecker

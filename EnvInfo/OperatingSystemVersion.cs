using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace EnvInfo
{
	/// <summary>
	/// The version of the operating system this program runs on, read from the registry.
	/// os6Edition is left to the caller.
	/// </summary>
	public class OperatingSystemVersion : OSVersionInfo
	{
		const string currentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
		const string productOptionsKey = @"SYSTEM\CurrentControlSet\Control\ProductOptions";

		/// <summary>
		/// Windows' names of the suites in the ProductSuite value.
		/// </summary>
		static readonly Dictionary<string, OSSuites> suiteNames = new Dictionary<string, OSSuites>() {
			{ "Small Business",             OSSuites.SmallBusiness },
			{ "Enterprise",                 OSSuites.Enterprise },
			{ "BackOffice",                 OSSuites.BackOffice },
			{ "CommunicationServer",        OSSuites.Communications },
			{ "Terminal Server",            OSSuites.Terminal },
			{ "Small Business(Restricted)", OSSuites.SmallBusinessRestricted },
			{ "EmbeddedNT",                 OSSuites.EmbeddedNT },
			{ "DataCenter",                 OSSuites.Datacenter },
			{ "Personal",                   OSSuites.Personal },
			{ "Blade",                      OSSuites.Blade },
			{ "Embedded(Restricted)",       OSSuites.EmbeddedRestricted }
		};

		/// <summary>
		/// This machine's version, read afresh on every call.
		/// </summary>
		public static OperatingSystemVersion Current
		{
			get
			{
				return new OperatingSystemVersion();
			}
		}

		public OperatingSystemVersion()
			: base(OSPlatformId.Win32NT)
		{
			// Windows 10 and later keep the real version in these two values; CurrentVersion
			// stays "6.3" there.
			object major = EnvInfoUtil.GetRegistryValue(RegistryHive.LocalMachine, currentVersionKey, "CurrentMajorVersionNumber");
			object minor = EnvInfoUtil.GetRegistryValue(RegistryHive.LocalMachine, currentVersionKey, "CurrentMinorVersionNumber");
			if (major != null && minor != null)
			{
				OSMajorVersion = (int)major;
				OSMinorVersion = (int)minor;
			}
			else
			{
				object version = EnvInfoUtil.GetRegistryValue(RegistryHive.LocalMachine, currentVersionKey, "CurrentVersion");
				if (version != null)
				{
					string[] numbers = version.ToString().Split('.');	// "6.1"
					OSMajorVersion = int.Parse(numbers[0]);
					OSMinorVersion = int.Parse(numbers[1]);
				}
			}
			BuildNumber = EnvInfoUtil.DetectWindowsBuildNum() ?? -1;
			OSCSDVersion = (EnvInfoUtil.GetRegistryValue(RegistryHive.LocalMachine, currentVersionKey, "CSDVersion") ?? string.Empty).ToString();

			// A DWORD with the service pack major in the high byte and the minor in the low byte.
			object servicePack = EnvInfoUtil.GetRegistryValue(RegistryHive.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Windows", "CSDVersion");
			int csdVersion = servicePack != null ? (int)servicePack : 0;
			OSServicePackMajor = (short)((csdVersion >> 8) & 0xFF);
			OSServicePackMinor = (short)(csdVersion & 0xFF);

			object productType = EnvInfoUtil.GetRegistryValue(RegistryHive.LocalMachine, productOptionsKey, "ProductType");
			if (productType != null)
			{
				switch (productType.ToString())
				{
					case "WinNT":
						OSProductType = OSProductType.Workstation;
						break;
					case "LanmanNT":
						OSProductType = OSProductType.DomainController;
						break;
					case "ServerNT":
						OSProductType = OSProductType.Server;
						break;
				}
				ExtendedPropertiesAreSet = true;
			}

			OSSuites suites = 0;
			string[] productSuite = EnvInfoUtil.GetRegistryValue(RegistryHive.LocalMachine, productOptionsKey, "ProductSuite") as string[];
			if (productSuite != null)
			{
				foreach (string suiteName in productSuite)
				{
					OSSuites suite;
					if (suiteNames.TryGetValue(suiteName, out suite))
						suites |= suite;
				}
			}
			OSSuiteFlags = suites;

			OSArchitecture = Environment.Is64BitOperatingSystem ? OSArchitecture.x64 : OSArchitecture.x86;
		}
	}
}

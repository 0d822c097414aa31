/*
 * Holds a description of a Windows installation (platform id, major, minor and build numbers,
 * service-pack text, suite flags, product type, architecture and an optional edition) and turns
 * these raw values into enum values and display strings. The OSVersion property combines platform
 * id, product type and version numbers into one OSVersion value, and the suite, edition and
 * version-string properties and ToString all branch on that result. Suite flags, product type,
 * service pack and the reserved byte are guarded: their getters, and anything built on them, throw
 * InvalidOperationException until ExtendedPropertiesAreSet is true. Setting those values does not
 * set the flag, so callers must set it themselves after filling them in. The copy constructor,
 * Copy and Clone all end in one field-by-field copy routine.
 */
using System;
using System.Collections.Generic;

namespace EnvInfo
{
	/// <summary>
	/// OSVersionInfo contains information regarding the operating system.
	/// </summary>
	public class OSVersionInfo : ICloneable
	{
		/// <summary>
		/// Valid for all operating systems.
		/// </summary>
		public OSPlatformId OSPlatformId;

		/// <summary>
		/// OSMajorVersion takes a value from MajorVersionConst.
		/// </summary>
		public int OSMajorVersion = -1;

		/// <summary>
		/// OSMinorVersion takes a value from MinorVersionConst.
		/// </summary>
		public int OSMinorVersion = -1;

		/// <summary>
		/// BuildNumber takes a value from BuildNumberConst.
		/// </summary>
		public int BuildNumber = -1;

		/// <summary>
		/// OSCSDVersion typically returns the service pack information, or empty string if no service pack is installed.  You most likely want to use OSServicePackMajor and OSServicePackMinor instead.
		/// </summary>
		public string OSCSDVersion = string.Empty;

		/// <summary>
		/// Backing fields for the guarded properties. They start at -1 for the service pack, but
		/// the getters throw whenever ExtendedPropertiesAreSet is false, whatever value is stored
		/// here.
		/// </summary>
		short _ServicePackMajor = -1;
		short _ServicePackMinor = -1;
		OSSuites _OSSuiteFlags;
		/// <summary>
		/// OSVersion reads this field directly instead of the guarded property, so version
		/// resolution works even when ExtendedPropertiesAreSet is false. In that case it sees
		/// whatever product type was last assigned, or the enum's default.
		/// </summary>
		OSProductType _OSProductType;

		/// <summary>
		/// ExtendedPropertiesAreSet indicates whether OSSuiteFlags, OSProductType, etc. is valid.
		/// </summary>
		public bool ExtendedPropertiesAreSet = false;

		byte _Reserved;
		/// <summary>
		/// Starts as x86. The setter is protected, so outside code can change it only through a
		/// subclass or by copying another instance.
		/// </summary>
		OSArchitecture _OSArchitecture = OSArchitecture.x86;

		/// <summary>
		/// OSArchitecture is hardware architecture the operating system was compiled to run on.
		/// </summary>
		public OSArchitecture OSArchitecture
		{
			get
			{
				return _OSArchitecture;
			}
			protected set
			{
				_OSArchitecture = value;
			}
		}

		/// <summary>
		/// OSSuiteFlags indicates which operating system capabilities are enabled (e.g. Enterprise, Datacenter, etc.).
		/// </summary>
		public OSSuites OSSuiteFlags /* throws InvalidOperationException (if !ExtendedPropertiesAreSet) */
		{
			get
			{
				// The name is used only to build the exception message; the check itself depends
				// solely on ExtendedPropertiesAreSet.
				CheckExtendedProperty("OSSuiteFlags");
				return _OSSuiteFlags;
			}
			// Assigning here does not mark extended properties as set, so the getter still throws
			// until ExtendedPropertiesAreSet is switched on.
			set
			{
				_OSSuiteFlags = value;
			}
		}

		/// <summary>
		/// OSProductType is the type of operating system (e.g. Workstation, Server, etc.)
		/// </summary>
		public OSProductType OSProductType /* throws InvalidOperationException (if !ExtendedPropertiesAreSet) */
		{
			get
			{
				CheckExtendedProperty("OSProductType");
				return _OSProductType;
			}
			set
			{
				_OSProductType = value;
			}
		}
		/// <summary>
		/// OSServicePackMajor is the service pack major version, or 0 if no service pack is installed.
		/// </summary>
		public Int16 OSServicePackMajor /* throws InvalidOperationException (if !ExtendedPropertiesAreSet) */
		{
			get
			{
				CheckExtendedProperty("ServicePackMajor");
				return _ServicePackMajor;
			}
			set
			{
				_ServicePackMajor = value;
			}
		}

		/// <summary>
		/// OSServicePackMinor is the service pack minor version, or 0 if no service pack is installed.
		/// </summary>
		public Int16 OSServicePackMinor /* throws InvalidOperationException (if !ExtendedPropertiesAreSet) */
		{
			get
			{
				CheckExtendedProperty("ServicePackMinor");
				return _ServicePackMinor;
			}
			set
			{
				_ServicePackMinor = value;
			}
		}
		/// <summary>
		/// OSReserved is reserved; treat as undefined.
		/// </summary>
		public byte OSReserved  /* throws InvalidOperationException (if !ExtendedPropertiesAreSet) */
		{
			get
			{
				CheckExtendedProperty("Reserved");
				return _Reserved;
			}
			set
			{
				_Reserved = value;
			}
		}

		/// <summary>
		/// SuiteMask returns the same value as OSSuiteFlags; valid for all operating systems.
		/// </summary>
		public int SuiteMask /* throws InvalidOperationException (if !ExtendedPropertiesAreSet) */ /* SuiteMask returns the same value as OSSuiteFlags */
		{
			get
			{
				CheckExtendedProperty("SuiteMask");
				// Same stored flags as OSSuiteFlags, exposed as their underlying integer, and
				// guarded by the same check.
				return (int)_OSSuiteFlags;
			}
		}

		/// <summary>
		/// Exposes the stored product type cast to a byte. It is guarded like OSProductType, so it
		/// throws until ExtendedPropertiesAreSet is true.
		/// </summary>
		public byte ProductType /* throws InvalidOperationException (if !ExtendedPropertiesAreSet) */ /* ProductType returns the same value as OSProductType */
		{
			get
			{
				CheckExtendedProperty("ProductType");
				return (byte)_OSProductType;
			}
		}

		/// <summary>
		/// Builds a System.Version from the three number fields, dropping parts that are still at
		/// their -1 default. For example, 6/1/-1 gives Version(6,1), whose Build reads as -1, and a
		/// negative major or minor gives the empty Version(), which is 0.0.
		/// </summary>
		public Version Version
		{
			get
			{
				// Major and minor are both needed for any meaningful version, so if either is
				// unset the build number is ignored too.
				if ((OSMajorVersion < 0) || (OSMinorVersion < 0))
					return new Version();
				else if (BuildNumber < 0)
					return new Version(OSMajorVersion, OSMinorVersion);
				else
					return new Version(OSMajorVersion, OSMinorVersion, BuildNumber);
			}
		}

		public string VersionString
		{
			get
			{
				// Version.ToString prints only the components that were supplied, e.g. "6.1" or
				// "10.0.19045".
				return Version.ToString();
			}
		}

		/// <summary>
		/// Maps the platform id to a short label. It does not depend on extended properties.
		/// </summary>
		public string OSPlatformIdString
		{
			get
			{ // throws InvalidOperationException (if OSPlatformId invalid)
				switch (OSPlatformId)
				{
					case OSPlatformId.Win32s:
						return "Windows 32s";
					case OSPlatformId.Win32Windows:
						return "Windows 32";
					case OSPlatformId.Win32NT:
						return "Windows NT";
					case OSPlatformId.WinCE:
						return "Windows CE";
					default:
						throw new InvalidOperationException("Invalid OSPlatformId: " + OSPlatformId.ToString());
				}
			}
		}

		/// <summary>
		/// True when any bit of test is present in flags. For example, flags Enterprise|Terminal
		/// with test Enterprise is true, and with test Datacenter is false. If test combines
		/// several bits, one overlapping bit is enough.
		/// </summary>
		public static bool OSSuiteFlag(OSSuites flags, OSSuites test)
		{
			return ((flags & test) > 0);
		}

		/// <summary>
		/// Builds a comma-separated list of suite names in the fixed order checked below. For
		/// example, SmallBusiness plus Terminal gives "Small Business, Terminal Services", and no
		/// matching bits gives an empty string. Reading OSSuiteFlags makes this throw when extended
		/// properties are not set.
		/// </summary>
		public string OSSuiteString /* throws InvalidOperationException (if !ExtendedPropertiesAreSet) */
		{
			get
			{
				string s = string.Empty;
				OSSuites flags = OSSuiteFlags;

				if (OSSuiteFlag(flags, OSSuites.SmallBusiness))
					OSSuiteStringAdd(ref s, "Small Business");
				// The Enterprise bit produces text only on NT4, 2000 and 2003. On every other
				// OSVersion it adds nothing, and 2000 labels it "Advanced" instead of
				// "Enterprise".
				if (OSSuiteFlag(flags, OSSuites.Enterprise))
				{
					switch (OSVersion)
					{
						case OSVersion.WinNT4:
							OSSuiteStringAdd(ref s, "Enterprise");
							break;
						case OSVersion.Win2000:
							OSSuiteStringAdd(ref s, "Advanced");
							break;
						case OSVersion.Win2003: // OSVersion.Win2003R2 is not currently defined
							OSSuiteStringAdd(ref s, "Enterprise");
							break;
					}
				}
				if (OSSuiteFlag(flags, OSSuites.BackOffice))
					OSSuiteStringAdd(ref s, "BackOffice");
				if (OSSuiteFlag(flags, OSSuites.Communications))
					OSSuiteStringAdd(ref s, "Communications");
				if (OSSuiteFlag(flags, OSSuites.Terminal))
					OSSuiteStringAdd(ref s, "Terminal Services");
				if (OSSuiteFlag(flags, OSSuites.SmallBusinessRestricted))
					OSSuiteStringAdd(ref s, "Small Business Restricted");
				if (OSSuiteFlag(flags, OSSuites.EmbeddedNT))
					OSSuiteStringAdd(ref s, "Embedded");
				if (OSSuiteFlag(flags, OSSuites.Datacenter))
					OSSuiteStringAdd(ref s, "Datacenter");
				if (OSSuiteFlag(flags, OSSuites.Personal))
					OSSuiteStringAdd(ref s, "Home Edition");
				if (OSSuiteFlag(flags, OSSuites.Blade))
					OSSuiteStringAdd(ref s, "Web Edition");
				if (OSSuiteFlag(flags, OSSuites.EmbeddedRestricted))
					OSSuiteStringAdd(ref s, "Embedded Restricted");
				return s;
			}
		}

		/// <summary>
		/// Appends a suite name to the string passed by reference, adding a ", " separator only
		/// when something is already there, so there is no leading comma.
		/// </summary>
		static void OSSuiteStringAdd(ref string s, string suite)
		{
			if (s.Length > 0)
				s += ", ";
			s += suite;
		}

		/// <summary>
		/// Display names for the editions that OS6EditionString looks up. An edition value with no
		/// entry here yields null rather than an exception.
		/// </summary>
		static readonly Dictionary<OS6Edition, String> os6EditionDict = new Dictionary<OS6Edition, String>() {
			{ OS6Edition.PRODUCT_BUSINESS,                            "Business" },
			{ OS6Edition.PRODUCT_BUSINESS_N,                          "Business N" },
			{ OS6Edition.PRODUCT_CLUSTER_SERVER,                      "HPC Edition" },
			{ OS6Edition.PRODUCT_CLUSTER_SERVER_V,                    "HPC Edition without Hyper-V" },
			{ OS6Edition.PRODUCT_DATACENTER_SERVER,                   "Datacenter Server" },
			{ OS6Edition.PRODUCT_DATACENTER_SERVER_CORE,              "Datacenter Server (core installation)" },
			{ OS6Edition.PRODUCT_DATACENTER_SERVER_V,                 "Datacenter Server without Hyper-V" },
			{ OS6Edition.PRODUCT_DATACENTER_SERVER_CORE_V,            "Datacenter Server without Hyper-V (core installation)" },
			{ OS6Edition.PRODUCT_EMBEDDED,                            "Embedded" },
			{ OS6Edition.PRODUCT_ENTERPRISE,                          "Enterprise" },
			{ OS6Edition.PRODUCT_ENTERPRISE_N,                        "Enterprise N" },
			{ OS6Edition.PRODUCT_ENTERPRISE_E,                        "Enterprise E" },
			{ OS6Edition.PRODUCT_ENTERPRISE_SERVER,                   "Enterprise Server" },
			{ OS6Edition.PRODUCT_ENTERPRISE_SERVER_CORE,              "Enterprise Server (core installation)" },
			{ OS6Edition.PRODUCT_ENTERPRISE_SERVER_CORE_V,            "Enterprise Server without Hyper-V (core installation)" },
			{ OS6Edition.PRODUCT_ENTERPRISE_SERVER_IA64,              "Enterprise Server for Itanium-based Systems" },
			{ OS6Edition.PRODUCT_ENTERPRISE_SERVER_V,                 "Enterprise Server without Hyper-V" },
			{ OS6Edition.PRODUCT_ESSENTIALBUSINESS_SERVER_MGMT,       "Essential Business Server MGMT" },
			{ OS6Edition.PRODUCT_ESSENTIALBUSINESS_SERVER_ADDL,       "Essential Business Server ADDL" },
			{ OS6Edition.PRODUCT_ESSENTIALBUSINESS_SERVER_MGMTSVC,    "Essential Business Server MGMTSVC" },
			{ OS6Edition.PRODUCT_ESSENTIALBUSINESS_SERVER_ADDLSVC,    "Essential Business Server ADDLSVC" },
			{ OS6Edition.PRODUCT_HOME_BASIC,                          "Home Basic" },
			{ OS6Edition.PRODUCT_HOME_BASIC_N,                        "Home Basic N" },
			{ OS6Edition.PRODUCT_HOME_BASIC_E,                        "Home Basic E" },
			{ OS6Edition.PRODUCT_HOME_PREMIUM,                        "Home Premium" },
			{ OS6Edition.PRODUCT_HOME_PREMIUM_N,                      "Home Premium N" },
			{ OS6Edition.PRODUCT_HOME_PREMIUM_E,                      "Home Premium E" },
			{ OS6Edition.PRODUCT_HOME_PREMIUM_SERVER,                 "Home Premium Server" },
			{ OS6Edition.PRODUCT_HYPERV,                              "Microsoft Hyper-V Server" },
			{ OS6Edition.PRODUCT_MEDIUMBUSINESS_SERVER_MANAGEMENT,    "Windows Essential Business Management Server" },
			{ OS6Edition.PRODUCT_MEDIUMBUSINESS_SERVER_MESSAGING,     "Windows Essential Business Messaging Server" },
			{ OS6Edition.PRODUCT_MEDIUMBUSINESS_SERVER_SECURITY,      "Windows Essential Business Security Server" },
			{ OS6Edition.PRODUCT_PROFESSIONAL,                        "Professional" },
			{ OS6Edition.PRODUCT_PROFESSIONAL_N,                      "Professional N" },
			{ OS6Edition.PRODUCT_PROFESSIONAL_E,                      "Professional E" },
			{ OS6Edition.PRODUCT_SB_SOLUTION_SERVER,                  "SB Solution Server" },
			{ OS6Edition.PRODUCT_SB_SOLUTION_SERVER_EM,               "SB Solution Server EM" },
			{ OS6Edition.PRODUCT_SERVER_FOR_SB_SOLUTIONS,             "Server for SB Solutions" },
			{ OS6Edition.PRODUCT_SERVER_FOR_SB_SOLUTIONS_EM,          "Server for SB Solutions EM" },
			{ OS6Edition.PRODUCT_SERVER_FOR_SMALLBUSINESS,            "Windows Essential Server Solutions" },
			{ OS6Edition.PRODUCT_SERVER_FOR_SMALLBUSINESS_V,          "Windows Essential Server Solutions without Hyper-V" },
			{ OS6Edition.PRODUCT_SERVER_FOUNDATION,                   "Server Foundation" },
			{ OS6Edition.PRODUCT_SMALLBUSINESS_SERVER,                "Windows Small Business Server" },
			{ OS6Edition.PRODUCT_SMALLBUSINESS_SERVER_PREMIUM,        "Windows Small Business Server Premium" },
			{ OS6Edition.PRODUCT_SMALLBUSINESS_SERVER_PREMIUM_CORE,   "Windows Small Business Server Premium (core installation)" },
			{ OS6Edition.PRODUCT_SOLUTION_EMBEDDEDSERVER,             "Solution Embedded Server" },
			{ OS6Edition.PRODUCT_SOLUTION_EMBEDDEDSERVER_CORE,        "Solution Embedded Server (core installation)" },
			{ OS6Edition.PRODUCT_STANDARD_SERVER,                     "Standard Server" },
			{ OS6Edition.PRODUCT_STANDARD_SERVER_CORE,                "Standard Server (core installation)" },
			{ OS6Edition.PRODUCT_STANDARD_SERVER_SOLUTIONS,           "Standard Server Solutions" },
			{ OS6Edition.PRODUCT_STANDARD_SERVER_SOLUTIONS_CORE,      "Standard Server Solutions (core installation)" },
			{ OS6Edition.PRODUCT_STANDARD_SERVER_CORE_V,              "Standard Server without Hyper-V (core installation)" },
			{ OS6Edition.PRODUCT_STANDARD_SERVER_V,                   "Standard Server without Hyper-V" },
			{ OS6Edition.PRODUCT_STARTER,                             "Starter" },
			{ OS6Edition.PRODUCT_STARTER_N,                           "Starter N" },
			{ OS6Edition.PRODUCT_STARTER_E,                           "Starter E" },
			{ OS6Edition.PRODUCT_STORAGE_ENTERPRISE_SERVER,           "Enterprise Storage Server" },
			{ OS6Edition.PRODUCT_STORAGE_ENTERPRISE_SERVER_CORE,      "Enterprise Storage Server (core installation)" },
			{ OS6Edition.PRODUCT_STORAGE_EXPRESS_SERVER,              "Express Storage Server" },
			{ OS6Edition.PRODUCT_STORAGE_EXPRESS_SERVER_CORE,         "Express Storage Server (core installation)" },
			{ OS6Edition.PRODUCT_STORAGE_STANDARD_SERVER,             "Standard Storage Server" },
			{ OS6Edition.PRODUCT_STORAGE_STANDARD_SERVER_CORE,        "Standard Storage Server (core installation)" },
			{ OS6Edition.PRODUCT_STORAGE_WORKGROUP_SERVER,            "Workgroup Storage Server" },
			{ OS6Edition.PRODUCT_STORAGE_WORKGROUP_SERVER_CORE,       "Workgroup Storage Server (core installation)" },
			{ OS6Edition.PRODUCT_UNDEFINED,                           "Unknown product" },
			{ OS6Edition.PRODUCT_ULTIMATE,                            "Ultimate" },
			{ OS6Edition.PRODUCT_ULTIMATE_N,                          "Ultimate N" },
			{ OS6Edition.PRODUCT_ULTIMATE_E,                          "Ultimate E" },
			{ OS6Edition.PRODUCT_WEB_SERVER,                          "Web Server" },
			{ OS6Edition.PRODUCT_WEB_SERVER_CORE,                     "Web Server (core installation)" }
		};

		/// <summary>
		/// Optional edition code. Null means no edition is known, and OS6EditionString then returns
		/// null. It is copied by CopyThis like the other fields.
		/// </summary>
		public OS6Edition? os6Edition = null;

		/// <summary>
		/// Chooses edition text from the product type first and the resolved OSVersion second.
		/// Reading OSProductType makes this throw when extended properties are not set. An unlisted
		/// product type throws, while versions with no edition concept return "".
		/// </summary>
		public string OSEditionString /* throws InvalidOperationException (if !ExtendedPropertiesAreSet) */
		{
			get
			{
				string s;

				switch (OSProductType)
				{
					case OSProductType.Workstation:
						switch (OSVersion)
						{
							case OSVersion.Win32s:
							case OSVersion.Win95:
							case OSVersion.Win98:
							case OSVersion.WinME:
							case OSVersion.WinNT351:
								return "";
							case OSVersion.WinNT4:
								return "Workstation";
							case OSVersion.Win2000:
								return "Professional";
							case OSVersion.WinXP:
								// XP is the only workstation version whose edition comes from the
								// suite flags. The Personal bit means Home Edition, and anything
								// else is reported as Professional.
								if (OSSuiteFlag(OSSuiteFlags, OSSuites.Personal))
									return "Home Edition";
								else
									return "Professional";
							case OSVersion.WinXPx64:
							case OSVersion.WinCE:
								return "";
							case OSVersion.Vista:
							case OSVersion.Win7:
							case OSVersion.Win8:
							case OSVersion.Win8_1:
							case OSVersion.Win10:
							case OSVersion.Win11:
								// Newer client versions take the edition from the os6Edition
								// lookup. A null result from a missing or unknown edition is
								// turned into "" so callers never receive null.
								s = OS6EditionString();
								if (!string.IsNullOrEmpty(s))
									return s;
								return "";
							default:
								// An OSVersion not listed above for a workstation throws instead
								// of returning "".
								throw new InvalidOperationException("Invalid OSVersion: " + OSVersion.ToString());
						}
						break; // non-reachable
					// Domain controllers fall back to "" for any version not listed, instead of
					// throwing as the workstation branch does.
					case OSProductType.DomainController:
						switch (OSVersion)
						{
							case OSVersion.Vista:
							case OSVersion.Win7:
							case OSVersion.Win8:
							case OSVersion.Win8_1:
							case OSVersion.Win10:
							case OSVersion.Win11:
							case OSVersion.Win2008:
							case OSVersion.Win2008R2:
							case OSVersion.Win2012:
							case OSVersion.Win2012R2:
							case OSVersion.Win2016:
							case OSVersion.Win2019:
							case OSVersion.Win2022:
							case OSVersion.Win2025:
								s = OS6EditionString(); // Best effort?
								if (!string.IsNullOrEmpty(s))
									return s;
								return "";
							default:
								return "";
						}
						break; // non-reachable
					// Server editions are looked up only for 2008 and later; earlier server
					// versions get "".
					case OSProductType.Server:
						switch (OSVersion)
						{
							case OSVersion.Win2008:
							case OSVersion.Win2008R2:
							case OSVersion.Win2012:
							case OSVersion.Win2012R2:
							case OSVersion.Win2016:
							case OSVersion.Win2019:
							case OSVersion.Win2022:
							case OSVersion.Win2025:
								s = OS6EditionString();
								if (!string.IsNullOrEmpty(s))
									return s;
								return "";
							default:
								return "";
						}
						break; // non-reachable
					default:
						throw new InvalidOperationException("Invalid OSProductType: " + OSProductType.ToString());
				}
			}
		}

		/// <summary>
		/// Gives the product-type label that ToString appends after the edition. It throws for an
		/// unlisted product type and, through the OSProductType getter, when extended properties
		/// are not set.
		/// </summary>
		public string OSTypeString /* throws InvalidOperationException (if !ExtendedPropertiesAreSet) */
		{
			get
			{
				switch (OSProductType)
				{
					case OSProductType.Workstation:
						return "Workstation";
					case OSProductType.DomainController:
						return "Domain Controller";
					case OSProductType.Server:
						return "Server";
					default:
						throw new InvalidOperationException("Invalid OSProductType: " + OSProductType.ToString());
				}
			}
		}

		/// <summary>
		/// OSVersion indicates which Windows operating system we're running on.
		/// </summary>
		public OSVersion OSVersion
		{
			get
			{
				// The platform id decides first. Win32Windows is split by minor version alone,
				// while Win32NT is split by product type and then by major and minor version.
				switch (OSPlatformId)
				{
					case OSPlatformId.Win32s:
						return OSVersion.Win32s;
					case OSPlatformId.Win32Windows:
						// For this platform only the minor number is checked: 0 gives Win95, 10
						// gives Win98 and 90 gives WinME. Any other minor throws, whatever the
						// major is.
						switch (OSMinorVersion)
						{
							case MinorVersionConst.Win95:
								return OSVersion.Win95;
							case MinorVersionConst.Win98:
								return OSVersion.Win98;
							case MinorVersionConst.WinME:
								return OSVersion.WinME;
							default:
								throw new InvalidOperationException("Invalid Win32Windows MinorVersion: " + OSMinorVersion.ToString());
						}/* non-reachable */ break;
					case OSPlatformId.Win32NT:
						// Workstation goes down the client branch, and every other product type,
						// including an unlisted one, uses the server mapping.
						switch (_OSProductType)
						{
							case OSProductType.Workstation:
								// Each case label here is a distinct major number: 3, 4, 5, 6 and
								// 10. Minor versions are checked only for 5 and 6.
								switch (OSMajorVersion)
								{
									case MajorVersionConst.WinNT351:
										return OSVersion.WinNT351;
									case MajorVersionConst.WinNT4:
										return OSVersion.WinNT4;
									// Major 5 with minor 0 is 2000 and minor 1 is XP. Any other
									// minor, such as 5.2, is taken as XP x64 on workstations,
									// while the server branch maps 5.x other than 5.0 to 2003.
									case MajorVersionConst.WinNT5:
										switch (OSMinorVersion)
										{
											case MinorVersionConst.Win2000:
												return OSVersion.Win2000;
											case MinorVersionConst.WinXP:
												return OSVersion.WinXP;
											default:
												return OSVersion.WinXPx64;
										}
									case MajorVersionConst.Vista:
										switch (OSMinorVersion)
										{
											case MinorVersionConst.Vista:
												return OSVersion.Vista;
											case MinorVersionConst.Win7:
												return OSVersion.Win7;
											case MinorVersionConst.Win8:
												return OSVersion.Win8;
											case MinorVersionConst.Win8_1:
												return OSVersion.Win8_1;
											// A 6.x minor above 3 is reported as 8.1.
											default:
												return OSVersion.Win8_1; // default to the newest
										}
										break; // non-reachable
									case MajorVersionConst.Win10:
										// Windows 10 and 11 share version 10.0, so the build
										// number decides. For example, build 22631 gives Win11 and
										// 19045 gives Win10. An unset BuildNumber makes
										// Version.Build -1, which gives Win10.
										if (Version.Build < 22000)
											return OSVersion.Win10;
										else
											return OSVersion.Win11;
									// Any other major version maps to Win11.
									default:
										return OSVersion.Win11;
								}/* non-reachable */ break;
							case OSProductType.Server:
							case OSProductType.DomainController:
							default:
								switch (OSMajorVersion)
								{
									case MajorVersionConst.WinNT351:
										return OSVersion.WinNT351;
									case MajorVersionConst.WinNT4:
										return OSVersion.WinNT4;
									case MajorVersionConst.WinNT5:
										switch (OSMinorVersion)
										{
											case MinorVersionConst.Win2000:
												return OSVersion.Win2000;
											default:
												return OSVersion.Win2003;
										}
									// Server 6.x uses the same minors as the client versions: 0 is
									// 2008, 1 is 2008 R2, 2 is 2012 and 3 is 2012 R2. A higher
									// minor is reported as 2012 R2.
									case MajorVersionConst.Win2008:
										switch (OSMinorVersion)
										{
											case MinorVersionConst.Win2008:
												return OSVersion.Win2008;
											case MinorVersionConst.Win2008R2:
												return OSVersion.Win2008R2;
											case MinorVersionConst.Win2012:
												return OSVersion.Win2012;
											case MinorVersionConst.Win2012R2:
												return OSVersion.Win2012R2;
											default:
												return OSVersion.Win2012R2;
										}
										break; // non-reachable
									case MajorVersionConst.Win2016:
										// On major 10 the server release is chosen from a build
										// number detected through EnvInfoUtil, not from this
										// instance's BuildNumber field. For example, 17763 gives
										// 2019, 20348 gives 2022 and 26100 or higher gives 2025.
										int? buildNum = EnvInfoUtil.DetectWindowsBuildNum();
										if (buildNum != null && buildNum >= 14393)
										{
											if (buildNum < 17763)
												return OSVersion.Win2016;
											else if (buildNum < 20348)
												return OSVersion.Win2019;
											else if (buildNum < 26100)
												return OSVersion.Win2022;
											else
												return OSVersion.Win2025;
										}
										else
										{
											// A null detection result or a build below 14393 both
											// fall back to 2016.
											return OSVersion.Win2016; // Best guess
										}
									// Any other major version maps to Win2025.
									default:
										return OSVersion.Win2025;
								}/* non-reachable */ break;
						}/* non-reachable */ break;
					case OSPlatformId.WinCE:
						return OSVersion.WinCE;
					default:
						throw new InvalidOperationException("Invalid OSPlatformId: " + OSPlatformId.ToString());
				}
			}
		}
		
		/// <summary>
		/// Turns the resolved OSVersion into its display name, so it throws in any case where the
		/// OSVersion getter throws.
		/// </summary>
		public string OSVersionString
		{
			get
			{
				switch (OSVersion)
				{
					case OSVersion.Win32s:
						return "Windows 32s";
					case OSVersion.Win95:
						return "Windows 95";
					case OSVersion.Win98:
						return "Windows 98";
					case OSVersion.WinME:
						return "Windows ME";
					case OSVersion.WinNT351:
						return "Windows NT 3.51";
					case OSVersion.WinNT4:
						return "Windows NT 4";
					case OSVersion.Win2000:
						return "Windows 2000";
					case OSVersion.WinXP:
						return "Windows XP";
					case OSVersion.Win2003:
						return "Windows 2003";
					case OSVersion.WinXPx64:
						return "Windows XP x64";
					case OSVersion.WinCE:
						return "Windows CE";
					case OSVersion.Vista:
						return "Windows Vista";
					case OSVersion.Win7:
						return "Windows 7";
					case OSVersion.Win8:
						return "Windows 8";
					case OSVersion.Win8_1:
						return "Windows 8.1";
					case OSVersion.Win10:
						return "Windows 10";
					case OSVersion.Win11:
						return "Windows 11";
					case OSVersion.Win2008:
						return "Windows 2008";
					case OSVersion.Win2008R2:
						return "Windows 2008 R2";
					case OSVersion.Win2012:
						return "Windows 2012";
					case OSVersion.Win2012R2:
						return "Windows 2012 R2";
					case OSVersion.Win2016:
						return "Windows 2016";
					case OSVersion.Win2019:
						return "Windows 2019";
					case OSVersion.Win2022:
						return "Windows 2022";
					case OSVersion.Win2025:
						return "Windows 2025";
					default:
						throw new InvalidOperationException("Invalid OSVersion: " + OSVersion.ToString());
				}
			}
		}

		/// <summary>
		/// Returns the display name for os6Edition, or null when the field is null or the value has
		/// no entry in the dictionary. Callers check with IsNullOrEmpty, so null and "" are treated
		/// alike.
		/// </summary>
		public string OS6EditionString()
		{
			if ((os6Edition != null) && os6EditionDict.ContainsKey(os6Edition.Value))
			{
				return os6EditionDict[os6Edition.Value];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Shared guard for all extended-property getters. It returns quietly when the flag is
		/// true, and otherwise throws with the property name quoted in the message.
		/// </summary>
		void CheckExtendedProperty(string property)
		{
			if (ExtendedPropertiesAreSet)
				return;
			throw new InvalidOperationException("'" + property + "' is not set");
		}

		#region construct, copy, clone
		/// <summary>
		/// Leaves major, minor and build at -1, the CSD text empty, the architecture x86 and
		/// extended properties unset.
		/// </summary>
		public OSVersionInfo()
		{
		}

		/// <summary>
		/// OSVersionInfo(OSPlatformId osPlatformId) constructs a new OSVersionInfo with OSPlatformId specified.
		/// </summary>
		/// <param name="osPlatformId"></param>
		public OSVersionInfo(OSPlatformId osPlatformId)
		{
			OSPlatformId = osPlatformId;
		}

		/// <summary>
		/// OSVersionInfo(OSPlatformId osPlatformId, int majorVersion, int minorVersion) constructs a new OSVersionInfo with OSPlatformId, OSMajorVersion and OSMinorVersion specified.
		/// </summary>
		/// <param name="osPlatformId"></param>
		/// <param name="majorVersion"></param>
		/// <param name="minorVersion"></param>
		public OSVersionInfo(OSPlatformId osPlatformId, int majorVersion, int minorVersion)
		{
			OSPlatformId = osPlatformId;
			OSMajorVersion = majorVersion;
			OSMinorVersion = minorVersion;
		}

		/// <summary>
		/// OSVersionInfo(OSPlatformId osPlatformId, int majorVersion, int minorVersion, OSProductType osProductType) constructs a new OSVersionInfo with OSPlatformId, OSMajorVersion, OSMinorVersion and OSProductType specified.
		/// </summary>
		/// <param name="osPlatformId"></param>
		/// <param name="majorVersion"></param>
		/// <param name="minorVersion"></param>
		/// <param name="osProductType"></param>
		public OSVersionInfo(OSPlatformId osPlatformId, int majorVersion, int minorVersion, OSProductType osProductType)
		{
			OSPlatformId = osPlatformId;
			OSMajorVersion = majorVersion;
			OSMinorVersion = minorVersion;
			// This goes through the OSProductType setter, so the product type is stored, but
			// ExtendedPropertiesAreSet stays false and the getter still throws until a caller sets
			// it.
			OSProductType = osProductType;
		}

		/// <summary>
		/// OSVersionInfo(OSVersionInfo o) is a copy constructor.
		/// </summary>
		/// <param name="o"></param>
		public OSVersionInfo(OSVersionInfo o)
		{
			// Calls the private non-virtual CopyThis rather than the virtual Copy, so constructing
			// never runs an overridden Copy from a subclass. A null argument fails on the first
			// field read.
			CopyThis(o);
		}

		/// <summary>
		/// Overwrites every field of this instance with the values from o, so nothing from the
		/// previous state survives.
		/// </summary>
		public virtual void Copy(OSVersionInfo o)
		{
			CopyThis(o);
		}

		/// <summary>
		/// Subclasses can override this to return their own type. Clone relies on it, so ICloneable
		/// callers get the subclass copy too.
		/// </summary>
		public virtual OSVersionInfo CreateCopy()
		{
			return new OSVersionInfo(this);
		}

		public virtual object Clone()
		{
			return CreateCopy();
		}

		/// <summary>
		/// Copies fields directly, bypassing the property getters, so copying never throws on an
		/// instance without extended properties.
		/// </summary>
		void CopyThis(OSVersionInfo o)
		{
			OSPlatformId = o.OSPlatformId;
			OSMajorVersion = o.OSMajorVersion;
			OSMinorVersion = o.OSMinorVersion;
			BuildNumber = o.BuildNumber;
			OSCSDVersion = o.OSCSDVersion;
			_OSSuiteFlags = o._OSSuiteFlags;
			_OSProductType = o._OSProductType;
			_ServicePackMajor = o._ServicePackMajor;
			_ServicePackMinor = o._ServicePackMinor;
			_Reserved = o._Reserved;
			ExtendedPropertiesAreSet = o.ExtendedPropertiesAreSet;
			_OSArchitecture = o._OSArchitecture;
			os6Edition = o.os6Edition;
		}

		/// <summary>
		/// Because no == operator is defined in this class, another OSVersionInfo counts as equal
		/// only when it is the very same instance, even if every field matches. This is consistent
		/// with the identity-based GetHashCode below.
		/// </summary>
		public override bool Equals(object o)
		{
			OSVersionInfo o2 = o as OSVersionInfo;
			if (o2 != null)
				return this == o2;
			else
				return base.Equals(o);
		}

		public override int GetHashCode()
		{
			// Uses the object identity hash, which agrees with the reference comparison in Equals.
			return base.GetHashCode();
		}
		#endregion

		/// <summary>
		/// Builds the summary from the parts that are set. For example, Win7 with extended
		/// properties, Workstation, edition Ultimate, CSD "Service Pack 1" and build 7601 gives
		/// "Windows 7 Ultimate Workstation Service Pack 1 v6.1.7601".
		/// </summary>
		public override string ToString()
		{
			string s = OSVersionString;
			// The edition and type strings read guarded properties, so they are added only when
			// extended properties are set, which avoids the InvalidOperationException. Without
			// them the result is just the version name, the CSD text and the numbers.
			if (ExtendedPropertiesAreSet)
			{
				string edition = OSEditionString;
				if (!string.IsNullOrEmpty(edition))
				{
					s += " " + edition;
				}
				string type = OSTypeString;
				if (!string.IsNullOrEmpty(type))
				{
					s += " " + type;
				}
			}
			if (OSCSDVersion.Length > 0) // e.g. "Service Pack 3"
				s += " " + OSCSDVersion;
			// Uses VersionString, so unset parts are left out, e.g. " v6.1" when no build number
			// is stored.
			s += " v" + VersionString;
			return s;
		}

		#region MajorVersionConst and MinorVersionConst
		/// <summary>
		/// Intended use: OSVersionInfo.OSMajorVersion = OSVersionInfo.MajorVersionConst.Win2000;
		/// </summary>
		public class MajorVersionConst
		{
			/// <summary>
			/// Several names share one value; for example, 95, 98, ME and NT4 are all 4. A major
			/// number alone therefore does not identify a release, and OSVersion also uses the
			/// platform id, minor number, product type and build number.
			/// </summary>
			public const int Win32s   = 0;
			public const int Win95    = 4;
			public const int Win98    = 4;
			public const int WinME    = 4;
			public const int WinNT351 = 3;
			public const int WinNT4   = 4;
			public const int WinNT5   = 5;
			public const int Win2000  = 5;
			public const int WinXP    = 5;
			public const int Win2003  = 5;
			public const int WinXPx64 = 5;
			public const int Vista    = 6;
			public const int Win7     = 6;
			public const int Win8     = 6;
			public const int Win8_1   = 6;
			public const int Win10    = 10;
			public const int Win11    = 10;
			public const int Win2008  = 6;
			public const int Win2008R2= 6;
			public const int Win2012  = 6;
			public const int Win2012R2= 6;
			public const int Win2016  = 10;

		};

		/// <summary>
		/// Intended use: OSVersionInfo.OSMinorVersion = OSVersionInfo.MinorVersionConst.Win2000;
		/// </summary>
		public class MinorVersionConst
		{
			/// <summary>
			/// Paired with the major values, these distinguish releases that share a major, such as
			/// 6.1 for Win7 and 2008 R2. Pairs that are fully equal, like 5.2 for 2003 and XP x64
			/// or 10.0 for Win10 and Win11, are told apart by product type or build number.
			/// </summary>
			public const int Win32s   = 0;
			public const int Win95    = 0;
			public const int Win98    = 10;
			public const int WinME    = 90;
			public const int WinNT351 = 51;
			public const int WinNT4   = 0;
			public const int Win2000  = 0;
			public const int WinXP    = 1;
			public const int Win2003  = 2;
			public const int WinXPx64 = 2;
			public const int Vista    = 0;
			public const int Win7     = 1;
			public const int Win8     = 2;
			public const int Win8_1   = 3;
			public const int Win10    = 0;
			public const int Win11    = 0;
			public const int Win2008  = 0;
			public const int Win2008R2= 1;
			public const int Win2012  = 2;
			public const int Win2012R2= 3;
			public const int Win2016  = 0;

			/// <summary>
			/// The private constructor prevents instances being created, so the class serves only
			/// as a holder for the constants.
			/// </summary>
			private MinorVersionConst()
			{
			}
		};
		#endregion
	}
}

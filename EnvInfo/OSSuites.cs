/*
 * Flags of the Windows suites installed, which can be combined with | as OperatingSystemVersion
 * does for each name it finds in ProductSuite.
 */
using System;

namespace EnvInfo
{
	/// <summary>
	/// Windows' VER_SUITE_* flags.
	/// </summary>
	[Flags]
	public enum OSSuites
	{
		SmallBusiness = 0x0001,
		Enterprise = 0x0002,
		BackOffice = 0x0004,
		Communications = 0x0008,
		Terminal = 0x0010,
		SmallBusinessRestricted = 0x0020,
		EmbeddedNT = 0x0040,
		Datacenter = 0x0080,
		Personal = 0x0200,
		Blade = 0x0400,
		EmbeddedRestricted = 0x0800
	}
}

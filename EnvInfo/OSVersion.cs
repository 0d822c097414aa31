namespace EnvInfo
{
	/// <summary>
	/// The Windows releases that OSVersionInfo.OSVersion tells apart.
	/// </summary>
	public enum OSVersion
	{
		Win32s,
		Win95,
		Win98,
		WinME,
		WinNT351,
		WinNT4,
		Win2000,
		WinXP,
		Win2003,
		WinXPx64,
		WinCE,
		Vista,
		Win7,
		Win8,
		Win8_1,
		Win10,
		Win11,
		Win2008,
		Win2008R2,
		Win2012,
		Win2012R2,
		Win2016,
		Win2019,
		Win2022,
		Win2025
	}
}

namespace EnvInfo
{
	/// <summary>
	/// The platform families of Windows, with the values of System.PlatformID.
	/// </summary>
	public enum OSPlatformId
	{
		Win32s = 0,
		Win32Windows = 1,
		Win32NT = 2,
		WinCE = 3
	}
}

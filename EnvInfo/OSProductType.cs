namespace EnvInfo
{
	/// <summary>
	/// Windows' VER_NT_* product types.
	/// </summary>
	public enum OSProductType
	{
		Workstation = 1,
		DomainController = 2,
		Server = 3
	}
}

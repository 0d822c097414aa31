/*
 * Names the two processor architectures of the operating system.
 */
namespace EnvInfo
{
	public enum OSArchitecture
	{
		x86,
		x64
	}
}

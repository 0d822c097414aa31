/*
 * Declares two named values for callers to pick from: Wow64 as 0 and Wow6432 as 1.
 */
namespace EnvChecker
{
    public enum RegistryHiveWow
    {
        Wow64 = 0,
        Wow6432 = 1
    }
}

/*
 * Holds a .NET Framework version as an integer such as 472 and display text such as "v4.7.2".
 */
namespace EnvInfo
{
    public class NetFwVer
    {
        public int intVer { get; private set; }	// 472
        public string displayVer { get; private set; }	// "v4.7.2"

        public NetFwVer(int intVer, string displayVer)
        {
            this.intVer = intVer;
            this.displayVer = displayVer;
        }
    }
}

/*
 * Holds a Windows release ID as text, and as an integer that is null when the text is not numeric.
 */
using Microsoft.Win32;

namespace EnvInfo
{
    public class WindowsReleaseId
    {
        public string asString { get; private set; }
        public int? asInt { get; private set; }

        public WindowsReleaseId(string asString, int? asInt)
        {
            this.asString = asString;
            this.asInt = asInt;
        }
    }
}

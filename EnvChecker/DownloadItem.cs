/*
 * Pairs a display name with the URL offered for installing a prerequisite.
 */
namespace EnvChecker
{
    class DownloadItem
    {
        public string name;
        public string url;

        public DownloadItem(string name, string url)
        {
            this.name = name;
            this.url  = url;
        }
    }
}

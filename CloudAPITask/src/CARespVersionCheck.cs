/*
 * Carries a version-check reply: upgrade need, client version, download link and upgrade tip.
 */
using System.Windows;

namespace CloudAPI_Task
{
    public class CARespVersionCheck
    {
        public NeedUpgrade upgrade { get; set; }
        public string clientVersion { get; set; }
        public string downloadUrl { get; set; }
        public string upgradeTip { get; set; }
    }
}

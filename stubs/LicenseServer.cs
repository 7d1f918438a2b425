// Stand-in for the licence server client (IDNET.CLASSES.LICENSESERVER). No licence server can be had
// here, so this stand-in always refuses: no key, setting or date lets a check pass.
namespace IDNET.CLASSES.LICENSESERVER
{
    public class LicenseCheck
    {
        private readonly string FUrl;
        private readonly int FPort;

        public LicenseCheck(string url, int port, string productId)
        {
            FUrl = url;
            FPort = port;
            ProductID = productId;
        }

        public string ProductID { get; set; }

        public bool checkLicense(out string reason)
        {
            reason = $"Keine Lizenz für Produkt {ProductID} auf dem Lizenzserver {FUrl}:{FPort}.";
            return false;
        }
    }
}

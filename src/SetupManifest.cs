using System.Xml.Linq;

namespace NORVOVEX.CSP.Setup
{
    /// <summary>
    /// The setup manifest that PackageBuilder writes: which setup.exe belongs to the package and
    /// the WebView2 runtime version it needs.
    /// </summary>
    public class SetupManifest
    {
        public string WebViewVersion { get; private set; }
        public string Name { get; private set; }
        public string Hash { get; private set; }

        public static SetupManifest Load()
        {
            var manifest = XElement.Parse(Utils.IO.CreateWebClient().DownloadString(Utils.Uris.SetupManifest));
            return new SetupManifest
            {
                WebViewVersion = manifest.Element("WebViewVersion")?.Value,
                Name = manifest.Element("Name")?.Value,
                Hash = manifest.Element("Hash")?.Value
            };
        }
    }
}

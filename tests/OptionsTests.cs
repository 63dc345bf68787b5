using System.IO;
using Xunit;

namespace NORVOVEX.CSP.Setup.Tests
{
    /// <summary>Options.Parse and AppendOptions with ArgsCollection, and SetupManifest.Load.</summary>
    public class OptionsTests
    {
        private static ArgsCollection Parse(params string[] words)
        {
            Utils.Options.InitializeOptions();
            return Utils.Options.Parse(new ArgsCollection(words));
        }

        [Fact]
        public void FlagsComeOffInAnyOrderAndWithoutCase()
        {
            var rest = Parse("-nocloud", "-NoLogHistory", "-STATELESS", "-install");
            Assert.True(Utils.Options.StateLessSetup);
            Assert.True(Utils.Options.NoCloud);
            Assert.Equal(0, Utils.Options.LogFileMaxSize);
            Assert.False(Utils.Options.MachineGlobalSetup);
            Assert.False(Utils.Options.GUISetup);
            Assert.Equal(1, rest.Count);
            Assert.True(rest.FirstIs("-install"));
        }

        [Fact]
        public void WindowWhenNothingIsLeftOrTheFirstWordIsNoOption()
        {
            Assert.Equal(0, Parse("-machineglobal").Count);
            Assert.True(Utils.Options.GUISetup);
            Assert.True(Utils.Options.MachineGlobalSetup);

            var rest = Parse("update", Utils.Options.Start64bitAfterUpdateOption);
            Assert.True(Utils.Options.GUISetup);
            Assert.True(Utils.Options.Start64BitAfterUpdate);
            Assert.Equal(new[] { "update", Utils.Options.Start64bitAfterUpdateOption }, (string[])rest);

            Parse("-uninstall");
            Assert.False(Utils.Options.GUISetup);
        }

        [Fact]
        public void AppendOptionsGivesAChildTheSameMode()
        {
            var rest = Parse("-largeloghistory", "-machineglobal", "-nocloud", "run", "update");
            string[] child = Utils.Options.AppendOptions(rest);

            var childRest = Parse(child);
            Assert.True(Utils.Options.MachineGlobalSetup);
            Assert.True(Utils.Options.NoCloud);
            Assert.False(Utils.Options.StateLessSetup);
            Assert.Equal(64 * 1024, Utils.Options.LogFileMaxSize);
            Assert.True(Utils.Options.GUISetup);
            Assert.Equal(new[] { "run", "update" }, (string[])childRest);
        }

        [Fact]
        public void SetupManifestIsReadFromTheFallbackRoot()
        {
            using (var server = new Server())
            {
                Directory.CreateDirectory(server.Package);
                var manifest = Path.Combine(server.Package, "setup.manifest");
                File.WriteAllText(manifest,
                    "<SetupManifest><WebViewVersion>120.0</WebViewVersion><Name>setup.exe</Name><Hash>abc=</Hash><Size>3</Size></SetupManifest>");
                Harness.PointAt(server.Root);
                Parse();
                Utils.Initialize();

                var loaded = SetupManifest.Load();
                Assert.Equal("120.0", loaded.WebViewVersion);
                Assert.Equal("setup.exe", loaded.Name);
                Assert.Equal("abc=", loaded.Hash);

                File.WriteAllText(manifest, "<SetupManifest><Name>setup.exe</Name><Hash>abc=</Hash></SetupManifest>");
                Assert.Null(SetupManifest.Load().WebViewVersion);
            }
        }
    }
}

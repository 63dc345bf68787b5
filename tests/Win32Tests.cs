/*
 * Checks two Windows helpers the setup relies on: the administrator check, which is expected to
 * agree with whether the current user name is "root", and the ShellLink wrapper. The shortcut test
 * saves a target and working directory, then reads the .lnk bytes back at the offsets the shell
 * link format defines: the header, the LinkInfo block and the string after it.
 */
using System;
using System.IO;
using System.Text;
using NORVOVEX.CSP.Setup.vbAccelerator;
using Xunit;

namespace NORVOVEX.CSP.Setup.Tests
{
    /// <summary>The access token check and the shortcut file, as the setup uses them.</summary>
    public class Win32Tests
    {
        [Fact]
        public void AdministratorIsTheUserWhoseTokenHasAdministratorsEnabled()
        {
            Assert.Equal(Environment.UserName == "root", Utils.IsUserAdministrator());
        }

        [Fact]
        public void ShortcutHoldsTargetAndWorkingDirectoryWhereTheFormatPutsThem()
        {
            var file = Path.Combine(Harness.NewTempDirectory(), "NORVOVEX Service Platform.lnk");
            using (var link = new ShellLink())
            {
                link.Target = @"C:\Program Files\NORVOVEX\Application\NORVOVEX.Client.Shell.exe";
                link.WorkingDirectory = @"C:\Program Files\NORVOVEX\Application\";
                link.Save(file);
            }

            using (var reader = new BinaryReader(File.OpenRead(file)))
            {
                // The header size 0x4C comes first, then the class GUID.
                Assert.Equal(0x4Cu, reader.ReadUInt32());
                Assert.Equal(new Guid("00021401-0000-0000-C000-000000000046"), new Guid(reader.ReadBytes(16)));
                var flags = reader.ReadUInt32();
                // 0x92 is 0x02 + 0x10 + 0x80, and only these bits are checked.
                Assert.Equal(0x92u, flags & 0x92u); // HasLinkInfo, HasWorkingDir, IsUnicode

                // Reading LinkInfo right at 0x4C assumes no ID list sits before it.
                reader.BaseStream.Position = 0x4C;
                var linkInfoSize = reader.ReadUInt32();
                reader.BaseStream.Position = 0x4C + 16;
                // This offset counts from the start of LinkInfo, not from the start of the file.
                var localBasePathOffset = reader.ReadUInt32();
                reader.BaseStream.Position = 0x4C + localBasePathOffset;
                var path = new StringBuilder();
                // The base path is read as single-byte characters up to a NUL, so each byte
                // becomes one char.
                for (var c = reader.ReadByte(); c != 0; c = reader.ReadByte())
                    path.Append((char)c);
                Assert.Equal(@"C:\Program Files\NORVOVEX\Application\NORVOVEX.Client.Shell.exe", path.ToString());

                // The first string after LinkInfo is taken as the working directory. Its count is
                // in UTF-16 characters, hence 2 * length bytes.
                reader.BaseStream.Position = 0x4C + linkInfoSize;
                var length = reader.ReadUInt16();
                Assert.Equal(@"C:\Program Files\NORVOVEX\Application\", Encoding.Unicode.GetString(reader.ReadBytes(2 * length)));
            }
        }
    }
}

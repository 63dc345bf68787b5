using System;
using System.IO;
using System.Text;

namespace NORVOVEX.CSP.Setup.vbAccelerator
{
    /// <summary>
    /// Writes a Windows shortcut (.lnk) in the Shell Link Binary File Format [MS-SHLLINK]
    /// directly, without the shell's COM objects: a ShellLinkHeader, a LinkInfo holding the target
    /// as its local base path, and the working directory as StringData.
    /// </summary>
    public sealed class ShellLink : IDisposable
    {
        private const uint HeaderSize = 0x4C;
        private static readonly Guid LinkClsid = new Guid("00021401-0000-0000-C000-000000000046");

        private const uint HasLinkInfo = 0x00000002;
        private const uint HasWorkingDir = 0x00000010;
        private const uint IsUnicode = 0x00000080;

        private const uint FileAttributeNormal = 0x00000080;
        private const uint SwShowNormal = 1;

        private const uint LinkInfoHeaderSize = 0x1C;
        private const uint VolumeIDAndLocalBasePath = 0x00000001;
        private const uint VolumeIDSize = 0x11;
        private const uint DriveFixed = 3;
        private const uint VolumeLabelOffset = 0x10;

        public string Target { get; set; }

        public string WorkingDirectory { get; set; }

        public void Save(string path)
        {
            var localBasePath = Encoding.Default.GetBytes(Target);

            using (var writer = new BinaryWriter(File.Create(path)))
            {
                // ShellLinkHeader: times, file size, icon index, hot key and reserved fields are 0.
                writer.Write(HeaderSize);
                writer.Write(LinkClsid.ToByteArray());
                writer.Write(HasLinkInfo | HasWorkingDir | IsUnicode);
                writer.Write(FileAttributeNormal);
                writer.Write(new byte[8 * 3 + 4 + 4]);
                writer.Write(SwShowNormal);
                writer.Write(new byte[2 + 2 + 4 + 4]);

                // LinkInfo: header, VolumeID with an empty label, LocalBasePath, empty
                // CommonPathSuffix. The strings are null-terminated.
                var localBasePathOffset = LinkInfoHeaderSize + VolumeIDSize;
                var commonPathSuffixOffset = localBasePathOffset + (uint)localBasePath.Length + 1;
                writer.Write(commonPathSuffixOffset + 1);
                writer.Write(LinkInfoHeaderSize);
                writer.Write(VolumeIDAndLocalBasePath);
                writer.Write(LinkInfoHeaderSize);
                writer.Write(localBasePathOffset);
                writer.Write(0u);
                writer.Write(commonPathSuffixOffset);

                writer.Write(VolumeIDSize);
                writer.Write(DriveFixed);
                writer.Write(0u);
                writer.Write(VolumeLabelOffset);
                writer.Write((byte)0);

                writer.Write(localBasePath);
                writer.Write((byte)0);
                writer.Write((byte)0);

                // StringData WORKING_DIR: a count of UTF-16 characters, no terminator.
                writer.Write((ushort)WorkingDirectory.Length);
                writer.Write(Encoding.Unicode.GetBytes(WorkingDirectory));

                // ExtraData: only the TerminalBlock.
                writer.Write(0u);
            }
        }

        public void Dispose()
        {
        }
    }
}

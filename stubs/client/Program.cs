// Stands in for NORVOVEX.Client.Shell.exe and NORVOVEX.Client.Shell.x64.exe: prints its own name,
// file version and arguments and appends the same line to client.log beside itself.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

static class Program
{
    static void Main(string[] args)
    {
        var exe = Assembly.GetExecutingAssembly().Location;
        var line = $"{DateTime.Now:s} {Path.GetFileNameWithoutExtension(exe)} {FileVersionInfo.GetVersionInfo(exe).FileVersion} args: {string.Join(" ", args)}";
        Console.WriteLine(line);
        File.AppendAllText(Path.Combine(Path.GetDirectoryName(exe), "client.log"), line + Environment.NewLine);
    }
}

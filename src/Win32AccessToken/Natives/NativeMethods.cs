/*
 * Declares the advapi32 and kernel32 calls and the native layouts that AccessToken and
 * SecurityIdentifier use. With them they open the process token, read its groups, elevation type
 * and linked token, and build or measure SIDs.
 */
using System;
using System.Runtime.InteropServices;

namespace NORVOVEX.CSP.Setup.Win32AccessToken.Natives
{
    /// <summary>
    /// TOKEN_INFORMATION_CLASS values passed to GetTokenInformation.
    /// </summary>
    internal enum TokenInformationClass
    {
        TokenGroups = 2,
        TokenElevationType = 18,
        TokenLinkedToken = 19
    }

    /// <summary>
    /// One entry of TOKEN_GROUPS. Sequential layout pads the DWORD to the pointer's alignment,
    /// as the Windows structure does.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SidAndAttributes
    {
        /// <summary>
        /// Points into the TOKEN_GROUPS buffer and is valid only until that buffer is freed.
        /// </summary>
        public IntPtr Sid;
        public GroupSidAttributes Attributes;
    }

    internal static class NativeMethods
    {
        /// <summary>
        /// SetLastError = true lets Win32Exception and GetLastWin32Error pick up the failure code
        /// after a false return.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool OpenProcessToken(IntPtr processHandle, TokenAccessLevels desiredAccess, out IntPtr tokenHandle);

        /// <summary>
        /// Called first with a zero length to learn the needed size through returnLength.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool GetTokenInformation(IntPtr tokenHandle, TokenInformationClass tokenInformationClass, IntPtr tokenInformation, int tokenInformationLength, out int returnLength);

        /// <summary>
        /// The returned length sizes the copy in SecurityIdentifier.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern int GetLengthSid(IntPtr sid);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CreateWellKnownSid(WellKnownSidType wellKnownSidType, IntPtr domainSid, byte[] sid, ref int sidSize);

        /// <summary>
        /// Returns a pseudo-handle for the current process, which needs no CloseHandle.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using NORVOVEX.CSP.Setup.Win32AccessToken.Natives;

namespace NORVOVEX.CSP.Setup.Win32AccessToken
{
    /// <summary>
    /// An open access token handle. Dispose closes it.
    /// </summary>
    public sealed class AccessToken : IDisposable
    {
        private IntPtr _handle;

        private AccessToken(IntPtr handle)
        {
            _handle = handle;
        }

        public static AccessToken OpenCurrentProcessToken(TokenAccessLevels desiredAccess)
        {
            if (!NativeMethods.OpenProcessToken(NativeMethods.GetCurrentProcess(), desiredAccess, out var handle))
                throw new Win32Exception();

            return new AccessToken(handle);
        }

        public TokenElevationType GetElevationType()
        {
            var buffer = GetInformation(TokenInformationClass.TokenElevationType);
            try
            {
                return (TokenElevationType)Marshal.ReadInt32(buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// The other token of a UAC split pair: the full token for a limited one. The caller owns
        /// the returned token.
        /// </summary>
        public AccessToken GetLinkedToken()
        {
            var buffer = GetInformation(TokenInformationClass.TokenLinkedToken);
            try
            {
                return new AccessToken(Marshal.ReadIntPtr(buffer));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Reads TOKEN_GROUPS: a DWORD count, then SID_AND_ATTRIBUTES entries starting at the
        /// pointer's alignment. The SIDs are copied before the buffer is freed.
        /// </summary>
        public IEnumerable<TokenGroupEntry> EnumerateGroups()
        {
            var buffer = GetInformation(TokenInformationClass.TokenGroups);
            try
            {
                var count = Marshal.ReadInt32(buffer);
                var entrySize = Marshal.SizeOf(typeof(SidAndAttributes));
                for (var i = 0; i < count; i++)
                {
                    var entry = (SidAndAttributes)Marshal.PtrToStructure(buffer + IntPtr.Size + i * entrySize, typeof(SidAndAttributes));
                    yield return new TokenGroupEntry(new SecurityIdentifier(entry.Sid), entry.Attributes);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public void Dispose()
        {
            if (_handle == IntPtr.Zero)
                return;

            NativeMethods.CloseHandle(_handle);
            _handle = IntPtr.Zero;
        }

        /// <summary>
        /// The first call only asks for the size. If it fails for another reason the size stays 0
        /// and the second call reports that error. The caller frees the buffer with FreeHGlobal.
        /// </summary>
        private IntPtr GetInformation(TokenInformationClass informationClass)
        {
            NativeMethods.GetTokenInformation(_handle, informationClass, IntPtr.Zero, 0, out var length);

            var buffer = Marshal.AllocHGlobal(length);
            if (!NativeMethods.GetTokenInformation(_handle, informationClass, buffer, length, out length))
            {
                var error = Marshal.GetLastWin32Error();
                Marshal.FreeHGlobal(buffer);
                throw new Win32Exception(error);
            }

            return buffer;
        }
    }
}

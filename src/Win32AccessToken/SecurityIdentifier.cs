/*
 * Holds a byte array owned by the instance, filled either by copying from native memory or by
 * CreateWellKnownSid, so it outlives the buffer it came from. Equality and hashing both run over
 * these bytes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using NORVOVEX.CSP.Setup.Win32AccessToken.Natives;

namespace NORVOVEX.CSP.Setup.Win32AccessToken
{
    /// <summary>
    /// A copy of a binary SID. Two identifiers are equal when their bytes are equal.
    /// </summary>
    public sealed class SecurityIdentifier
    {
        // SECURITY_MAX_SID_SIZE
        private const int MaxSidSize = 68;

        private readonly byte[] _bytes;

        private SecurityIdentifier(byte[] bytes)
        {
            _bytes = bytes;
        }

        /// <summary>
        /// Copies the SID at the pointer, which stays owned by the caller.
        /// </summary>
        internal SecurityIdentifier(IntPtr sid)
        {
            // GetLengthSid sizes the array so exactly the SID's bytes are copied.
            _bytes = new byte[NativeMethods.GetLengthSid(sid)];
            Marshal.Copy(sid, _bytes, 0, _bytes.Length);
        }

        public static SecurityIdentifier FromWellKnown(WellKnownSidType type)
        {
            // The buffer starts at the maximum SID size, so one call is enough. The call reports
            // the real length in size, and the array is trimmed to it.
            var bytes = new byte[MaxSidSize];
            var size = bytes.Length;
            if (!NativeMethods.CreateWellKnownSid(type, IntPtr.Zero, bytes, ref size))
                throw new Win32Exception();

            Array.Resize(ref bytes, size);
            return new SecurityIdentifier(bytes);
        }

        public static bool operator ==(SecurityIdentifier left, SecurityIdentifier right)
        {
            // The reference check covers two nulls, and a single null then gives false before any
            // bytes are compared.
            if (ReferenceEquals(left, right))
                return true;
            if (left is null || right is null)
                return false;
            return left._bytes.SequenceEqual(right._bytes);
        }

        public static bool operator !=(SecurityIdentifier left, SecurityIdentifier right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            // An object that isn't a SecurityIdentifier becomes null here and compares unequal.
            return this == (obj as SecurityIdentifier);
        }

        public override int GetHashCode()
        {
            // Every byte is folded into the hash, so equal byte arrays give equal hashes as ==
            // requires. Overflow wraps unless checked arithmetic is turned on.
            return _bytes.Aggregate(17, (hash, b) => hash * 31 + b);
        }
    }
}

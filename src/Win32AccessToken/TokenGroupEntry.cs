using System;
using NORVOVEX.CSP.Setup.Win32AccessToken.Natives;

namespace NORVOVEX.CSP.Setup.Win32AccessToken
{
    /// <summary>
    /// An SID/attribute pair returned when enumerating a token's group membership.
    /// </summary>
    public sealed class TokenGroupEntry
    {
        /// <summary>Create a token group entry pairing a SID with its attribute flags.</summary>
        /// <param name="sid">The group SID. Must not be null.</param>
        /// <param name="attributes">Flags describing the group's membership state.</param>
        public TokenGroupEntry( SecurityIdentifier sid, GroupSidAttributes attributes )
        {
            // Rejecting null here means every constructed entry has a Sid, so code reading Sid
            // needs no null check.
            Sid = sid ?? throw new ArgumentNullException( nameof( sid ) );
            // Flags are stored as given and never validated, so zero or any combination is
            // accepted.
            Attributes = attributes;
        }

        /// <summary>The group SID.</summary>
        public SecurityIdentifier Sid { get; }

        /// <summary>The group attribute flags (enabled, deny-only, owner, etc.).</summary>
        public GroupSidAttributes Attributes { get; }
    }
}

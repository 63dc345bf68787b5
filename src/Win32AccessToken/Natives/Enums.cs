using System;

namespace NORVOVEX.CSP.Setup.Win32AccessToken.Natives
{
    /// <summary>
    /// Access rights for a token handle (TOKEN_* in winnt.h).
    /// </summary>
    [Flags]
    public enum TokenAccessLevels : uint
    {
        Query = 0x0008
    }

    /// <summary>
    /// TOKEN_ELEVATION_TYPE: Limited is the filtered token of an administrator under UAC, whose
    /// linked token is the full one.
    /// </summary>
    public enum TokenElevationType
    {
        Default = 1,
        Full = 2,
        Limited = 3
    }

    /// <summary>
    /// WELL_KNOWN_SID_TYPE, only the SIDs this installer needs.
    /// </summary>
    public enum WellKnownSidType
    {
        WinBuiltinAdministratorsSid = 26
    }

    /// <summary>
    /// Attributes of a group in a token (SE_GROUP_* in winnt.h).
    /// </summary>
    [Flags]
    public enum GroupSidAttributes : uint
    {
        SE_GROUP_ENABLED = 0x00000004
    }
}

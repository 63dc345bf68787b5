/*
 * Stand-in for the Windows DLLs kernel32.dll, Shell32.dll and advapi32.dll, for running
 * setup.exe under Mono on Linux. build.sh builds this one file as libkernel32.so,
 * libShell32.so and libadvapi32.so; Mono finds them through LD_LIBRARY_PATH.
 *
 * Only the functions setup.exe calls are here. The token functions describe the real process:
 * the Administrators group is enabled when the effective user id is 0 and deny-only otherwise.
 * Errors go to errno, which is what Mono hands to Marshal.GetLastWin32Error for a
 * DllImport with SetLastError = true.
 */
#include <errno.h>
#include <iconv.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef int32_t HRESULT;
typedef void *HANDLE;
typedef void *PSID;

typedef struct
{
    uint32_t Data1;
    uint16_t Data2;
    uint16_t Data3;
    uint8_t Data4[8];
} GUID;

typedef struct
{
    PSID Sid;
    DWORD Attributes;
} SID_AND_ATTRIBUTES;

typedef struct
{
    DWORD GroupCount;
    SID_AND_ATTRIBUTES Groups[];
} TOKEN_GROUPS;

/* What OpenProcessToken hands out: the token of the process at the time it was opened. */
typedef struct
{
    uid_t EffectiveUserId;
} TOKEN;

#define TRUE 1
#define FALSE 0

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_SUCH_LOGON_SESSION 1312

#define S_OK ((HRESULT)0)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define HRESULT_FROM_WIN32(e) ((HRESULT)(0x80070000 | (e)))

#define CURRENT_PROCESS ((HANDLE)(intptr_t)-1)

#define TokenGroups 2
#define TokenElevationType 18
#define TokenLinkedToken 19

#define TokenElevationTypeDefault 1

#define WinWorldSid 1
#define WinBuiltinAdministratorsSid 26

#define SE_GROUP_MANDATORY 0x00000001
#define SE_GROUP_ENABLED_BY_DEFAULT 0x00000002
#define SE_GROUP_ENABLED 0x00000004
#define SE_GROUP_OWNER 0x00000008
#define SE_GROUP_USE_FOR_DENY_ONLY 0x00000010

static const GUID FOLDERID_Downloads =
    { 0x374DE290, 0x123F, 0x4565, { 0x91, 0x64, 0x39, 0xC4, 0x92, 0x5E, 0x46, 0x7B } };
static const GUID FOLDERID_PublicDownloads =
    { 0x3D644C9B, 0x1FB8, 0x4F30, { 0x9B, 0x45, 0xF6, 0x70, 0x23, 0x5F, 0x79, 0xC0 } };

#define PUBLIC_DOWNLOADS "/tmp/Public/Downloads"

static BOOL fail(DWORD error)
{
    errno = (int)error;
    return FALSE;
}

/* ---- kernel32 ---- */

BOOL FreeConsole(void)
{
    return TRUE;
}

HANDLE GetCurrentProcess(void)
{
    return CURRENT_PROCESS;
}

BOOL CloseHandle(HANDLE handle)
{
    if (handle == NULL)
        return fail(ERROR_INVALID_HANDLE);
    if (handle != CURRENT_PROCESS)
        free(handle);
    return TRUE;
}

/* ---- Shell32 ---- */

/* Returns the path as a malloc'd UTF-16 string: Marshal.FreeCoTaskMem frees it with free(). */
HRESULT SHGetKnownFolderPath(const GUID *folderId, DWORD flags, HANDLE token, uint16_t **path)
{
    char utf8[4096];
    const char *home = getenv("HOME");

    *path = NULL;
    if (memcmp(folderId, &FOLDERID_Downloads, sizeof(GUID)) == 0 && home != NULL)
        snprintf(utf8, sizeof(utf8), "%s/Downloads", home);
    else if (memcmp(folderId, &FOLDERID_PublicDownloads, sizeof(GUID)) == 0)
        snprintf(utf8, sizeof(utf8), "%s", PUBLIC_DOWNLOADS);
    else
        return HRESULT_FROM_WIN32(ERROR_FILE_NOT_FOUND);

    /* UTF-16 needs at most two bytes per UTF-8 byte, plus the terminator. */
    size_t inLeft = strlen(utf8);
    size_t outLeft = 2 * inLeft;
    uint16_t *result = calloc(inLeft + 1, sizeof(uint16_t));
    if (result == NULL)
        return E_OUTOFMEMORY;

    char *in = utf8;
    char *out = (char *)result;
    iconv_t converter = iconv_open("UTF-16LE", "UTF-8");
    iconv(converter, &in, &inLeft, &out, &outLeft);
    iconv_close(converter);

    *path = result;
    return S_OK;
}

void SHChangeNotify(int32_t eventId, uint32_t flags, const void *item1, const void *item2)
{
    /* No shell here that would need to refresh. */
}

/* ---- advapi32 ---- */

/* Writes a well-known SID when sid is not NULL and returns its length, or 0 if unknown. */
static DWORD well_known_sid(int type, uint8_t *sid)
{
    uint8_t authority;
    uint8_t count;
    uint32_t subAuthorities[2];

    switch (type)
    {
    case WinWorldSid: /* S-1-1-0 */
        authority = 1;
        count = 1;
        subAuthorities[0] = 0;
        break;
    case WinBuiltinAdministratorsSid: /* S-1-5-32-544 */
        authority = 5;
        count = 2;
        subAuthorities[0] = 32;
        subAuthorities[1] = 544;
        break;
    default:
        return 0;
    }

    if (sid != NULL)
    {
        /* Revision, sub-authority count, 48-bit big-endian authority, little-endian DWORDs. */
        memset(sid, 0, 8);
        sid[0] = 1;
        sid[1] = count;
        sid[7] = authority;
        memcpy(sid + 8, subAuthorities, 4 * count);
    }
    return 8 + 4 * count;
}

DWORD GetLengthSid(PSID sid)
{
    return 8 + 4 * ((uint8_t *)sid)[1];
}

BOOL CreateWellKnownSid(int type, PSID domainSid, PSID sid, DWORD *sidSize)
{
    DWORD length = well_known_sid(type, NULL);
    if (length == 0)
        return fail(ERROR_INVALID_PARAMETER);

    if (sid == NULL || *sidSize < length)
    {
        *sidSize = length;
        return fail(ERROR_INSUFFICIENT_BUFFER);
    }

    well_known_sid(type, sid);
    *sidSize = length;
    return TRUE;
}

BOOL OpenProcessToken(HANDLE process, DWORD desiredAccess, HANDLE *token)
{
    if (process != CURRENT_PROCESS)
        return fail(ERROR_INVALID_HANDLE);

    TOKEN *result = malloc(sizeof(TOKEN));
    result->EffectiveUserId = geteuid();
    *token = result;
    return TRUE;
}

/* Everyone, then Administrators: the SIDs follow the entries in the same buffer. */
static BOOL get_token_groups(TOKEN *token, TOKEN_GROUPS *groups, DWORD length, DWORD *returnLength)
{
    static const int types[] = { WinWorldSid, WinBuiltinAdministratorsSid };
    const DWORD count = sizeof(types) / sizeof(types[0]);

    DWORD needed = offsetof(TOKEN_GROUPS, Groups) + count * sizeof(SID_AND_ATTRIBUTES);
    for (DWORD i = 0; i < count; i++)
        needed += well_known_sid(types[i], NULL);

    *returnLength = needed;
    if (groups == NULL || length < needed)
        return fail(ERROR_INSUFFICIENT_BUFFER);

    uint8_t *sid = (uint8_t *)&groups->Groups[count];
    groups->GroupCount = count;
    for (DWORD i = 0; i < count; i++)
    {
        groups->Groups[i].Sid = sid;
        sid += well_known_sid(types[i], sid);
    }

    groups->Groups[0].Attributes = SE_GROUP_MANDATORY | SE_GROUP_ENABLED_BY_DEFAULT | SE_GROUP_ENABLED;
    groups->Groups[1].Attributes = token->EffectiveUserId == 0
        ? SE_GROUP_MANDATORY | SE_GROUP_ENABLED_BY_DEFAULT | SE_GROUP_ENABLED | SE_GROUP_OWNER
        : SE_GROUP_USE_FOR_DENY_ONLY;
    return TRUE;
}

BOOL GetTokenInformation(HANDLE token, int informationClass, void *information, DWORD length, DWORD *returnLength)
{
    if (token == NULL || token == CURRENT_PROCESS)
        return fail(ERROR_INVALID_HANDLE);

    switch (informationClass)
    {
    case TokenGroups:
        return get_token_groups(token, information, length, returnLength);
    case TokenElevationType:
        *returnLength = sizeof(int32_t);
        if (information == NULL || length < sizeof(int32_t))
            return fail(ERROR_INSUFFICIENT_BUFFER);
        *(int32_t *)information = TokenElevationTypeDefault;
        return TRUE;
    case TokenLinkedToken:
        /* Only a UAC split token (limited or full) has a linked token. */
        return fail(ERROR_NO_SUCH_LOGON_SESSION);
    default:
        return fail(ERROR_INVALID_PARAMETER);
    }
}

/*
 * Stand-in for the kernel32.dll call GetVolumeInformation under Mono, as the Client Generator's
 * Security page makes it (006 SecurityControl: the serial number of the volume holding the
 * program, offered for locking a client to it). The volume serial number is the file system ID
 * of the file system holding the given path (statvfs f_fsid, folded to 32 bits); the maximum
 * component length is its longest file name; no volume name, flags or file system name are given.
 * Mono maps kernel32.dll itself, so stubs/mono-run.sh maps only the entries named below here.
 * entries: GetVolumeInformation
 */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <sys/statvfs.h>

typedef int BOOL;
typedef uint16_t WCHAR;

#define ERROR_PATH_NOT_FOUND 3

/* UTF-16 to UTF-8 */
static char *utf8(const WCHAR *s)
{
    size_t n = 0, i = 0;
    char *out;
    while (s[n])
        n++;
    out = malloc(3 * n + 1);
    if (!out)
        return NULL;
    for (; *s; s++) {
        WCHAR c = *s;
        if (c < 0x80) {
            out[i++] = (char)c;
        } else if (c < 0x800) {
            out[i++] = (char)(0xC0 | (c >> 6));
            out[i++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[i++] = (char)(0xE0 | (c >> 12));
            out[i++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[i++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[i] = 0;
    return out;
}

BOOL GetVolumeInformation(const WCHAR *rootPathName, WCHAR *volumeNameBuffer, int volumeNameSize,
                          uint32_t *volumeSerialNumber, uint32_t *maximumComponentLength,
                          uint32_t *fileSystemFlags, WCHAR *fileSystemNameBuffer, int fileSystemNameSize)
{
    struct statvfs st;
    char *path = utf8(rootPathName ? rootPathName : (const WCHAR *)u"/");
    int rc = path ? statvfs(path, &st) : -1;
    free(path);
    if (rc != 0) {
        errno = ERROR_PATH_NOT_FOUND;
        return 0;
    }
    if (volumeSerialNumber)
        *volumeSerialNumber = (uint32_t)(st.f_fsid ^ ((uint64_t)st.f_fsid >> 32));
    if (maximumComponentLength)
        *maximumComponentLength = (uint32_t)st.f_namemax;
    if (fileSystemFlags)
        *fileSystemFlags = 0;
    if (volumeNameBuffer && volumeNameSize > 0)
        volumeNameBuffer[0] = 0;
    if (fileSystemNameBuffer && fileSystemNameSize > 0)
        fileSystemNameBuffer[0] = 0;
    return 1;
}

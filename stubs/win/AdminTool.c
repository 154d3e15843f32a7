/*
 * Stand-in for the product's admin tool (UserDesktop\files\AdminTool.exe) as the web portal runs
 * it: "AdminTool.exe /refreshwebportalurl" works out the portal's public URL from this machine's
 * name and the portal's public port (HKLM\SOFTWARE\RalleTo\JWTS portwebportal, 8080 when unset)
 * and leaves it in HKLM\SOFTWARE\RalleTo\JWTS WebPortalPublicUrl.
 * Built for Windows with MinGW by stubs/install-product.sh --wine.
 */
#include <windows.h>
#include <stdio.h>
#include <string.h>

int main(int argc, char **argv)
{
    DWORD port = 8080, size = sizeof(port), length;
    char name[MAX_COMPUTERNAME_LENGTH + 1], url[64];
    HKEY key;
    LONG rc;

    if (argc < 2 || _stricmp(argv[1], "/refreshwebportalurl") != 0) {
        fprintf(stderr, "usage: AdminTool.exe /refreshwebportalurl\n");
        return 1;
    }
    RegGetValueA(HKEY_LOCAL_MACHINE, "SOFTWARE\\RalleTo\\JWTS", "portwebportal", RRF_RT_REG_DWORD, NULL, &port, &size);
    length = sizeof(name);
    if (!GetComputerNameA(name, &length))
        return 2;
    snprintf(url, sizeof(url), "http://%s:%lu", name, (unsigned long)port);
    if (RegCreateKeyExA(HKEY_LOCAL_MACHINE, "SOFTWARE\\RalleTo\\JWTS", 0, NULL, 0, KEY_SET_VALUE, NULL, &key, NULL) != ERROR_SUCCESS)
        return 3;
    rc = RegSetValueExA(key, "WebPortalPublicUrl", 0, REG_SZ, (const BYTE *)url, (DWORD)strlen(url) + 1);
    RegCloseKey(key);
    printf("%s\n", url);
    return rc == ERROR_SUCCESS ? 0 : 4;
}

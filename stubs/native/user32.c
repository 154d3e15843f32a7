/*
 * Stand-in for the user32.dll calls of 002 folder under Mono, in place of the Windows Explorer
 * folder view that Windows shows inside the folder window's web browser control.
 * Every window has one child: the Explorer view, of class SHELLDLL_DefView. A WM_COMMAND sent to
 * it (a view mode) is what Explorer would act on; here it is appended, as its decimal code, to
 * the file named by SHELLVIEW_COMMAND_LOG when that is set.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#define WM_COMMAND 273

static char shell_view;
static const char shell_view_class[] = "SHELLDLL_DefView";

typedef int (*EnumChildProc)(void *hwnd, void *lParam);

int EnumChildWindows(void *parent, EnumChildProc proc, void *lParam)
{
    (void)parent;
    proc(&shell_view, lParam);
    return 1;
}

int GetClassNameW(void *hwnd, uint16_t *className, int maxCount)
{
    int n = 0;
    if (hwnd != &shell_view || maxCount <= 0)
        return 0;
    for (; shell_view_class[n] && n < maxCount - 1; n++)
        className[n] = (uint16_t)shell_view_class[n];
    className[n] = 0;
    return n;
}

intptr_t SendMessage(void *hwnd, int32_t msg, intptr_t wParam, intptr_t lParam)
{
    const char *log = getenv("SHELLVIEW_COMMAND_LOG");
    (void)lParam;
    if (hwnd == &shell_view && msg == WM_COMMAND && log) {
        FILE *f = fopen(log, "a");
        if (f) {
            fprintf(f, "%ld\n", (long)wParam);
            fclose(f);
        }
    }
    return 0;
}

/*
 * Stand-in for the parts of Windows' user32.dll that SageTray P/Invokes, so that it runs under
 * Mono on Linux (Mono finds libuser32.so beside SageTray.exe). It keeps the state that Windows
 * keeps for these calls and logs every call with its arguments on stderr. There is no Windows
 * shell here: no shell window, and no window is known to cover the screen.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define DESKTOP_WINDOW ((void *)(intptr_t)0x10010)

typedef struct { int32_t left, top, right, bottom; } RECT;

static void *s_foreground = NULL;
static void *s_blocking_window = NULL;
static char s_block_reason[512];

static void to_utf8(const uint16_t *text, char *out, size_t size)
{
    size_t n = 0;
    for (; text != NULL && *text != 0 && n + 4 < size; text++)
    {
        uint16_t c = *text;
        if (c < 0x80)
            out[n++] = (char)c;
        else if (c < 0x800)
        {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = 0;
}

int ShutdownBlockReasonCreate(void *window, const uint16_t *reason)
{
    s_blocking_window = window;
    to_utf8(reason, s_block_reason, sizeof(s_block_reason));
    fprintf(stderr, "[user32] ShutdownBlockReasonCreate(%p, \"%s\") -> 1\n", window, s_block_reason);
    return 1;
}

int ShutdownBlockReasonDestroy(void *window)
{
    int had_reason = (s_blocking_window == window && s_block_reason[0] != 0);
    s_blocking_window = NULL;
    s_block_reason[0] = 0;
    fprintf(stderr, "[user32] ShutdownBlockReasonDestroy(%p) -> 1 (%s)\n", window, had_reason ? "reason removed" : "no reason was set");
    return 1;
}

void *GetForegroundWindow(void)
{
    fprintf(stderr, "[user32] GetForegroundWindow() -> %p\n", s_foreground);
    return s_foreground;
}

int SetForegroundWindow(void *window)
{
    s_foreground = window;
    fprintf(stderr, "[user32] SetForegroundWindow(%p) -> 1\n", window);
    return 1;
}

int AllowSetForegroundWindow(uint32_t process_id)
{
    fprintf(stderr, "[user32] AllowSetForegroundWindow(%d) -> 1\n", (int)process_id);
    return 1;
}

void *GetDesktopWindow(void)
{
    fprintf(stderr, "[user32] GetDesktopWindow() -> %p\n", DESKTOP_WINDOW);
    return DESKTOP_WINDOW;
}

void *GetShellWindow(void)
{
    fprintf(stderr, "[user32] GetShellWindow() -> (nil)\n");
    return NULL;
}

int GetWindowRect(void *window, RECT *rect)
{
    /* No window sizes are known here, so every window gives an empty rectangle. */
    memset(rect, 0, sizeof(RECT));
    fprintf(stderr, "[user32] GetWindowRect(%p) -> 0\n", window);
    return 0;
}

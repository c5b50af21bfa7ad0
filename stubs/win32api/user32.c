/*
 * Stand-in for the parts of Windows' user32.dll that SageTray P/Invokes, so that it runs under
 * Mono on Linux (Mono finds libuser32.so beside SageTray.exe). The window calls answer from the X
 * display named by DISPLAY, whose window ids are Mono's window handles: the root window is the
 * desktop, the window with the input focus is the foreground window, and SetForegroundWindow
 * focuses the top-level window that holds the given one. The shutdown block reason is
 * kept as Windows keeps it. Every call is logged with its arguments on stderr. There is no Windows
 * shell here, so no shell window.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <X11/Xlib.h>

typedef struct { int32_t left, top, right, bottom; } RECT;

static Display *s_display = NULL;
static int s_x_error = 0;
static XErrorHandler s_previous_handler = NULL;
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

/* An X error (a window that is gone) is noted, and does not end the program. */
static int ignore_x_error(Display *display, XErrorEvent *error)
{
    s_x_error = 1;
    return 0;
}

/* Opens the display on first use and catches X errors until end_x_calls; NULL with no display. */
static Display *begin_x_calls(void)
{
    if (s_display == NULL)
        s_display = XOpenDisplay(NULL);
    if (s_display == NULL)
        return NULL;
    s_x_error = 0;
    s_previous_handler = XSetErrorHandler(ignore_x_error);
    return s_display;
}

/* Waits for the answers to the calls made, then puts the previous (Mono's) error handler back. */
static int end_x_calls(void)
{
    XSync(s_display, False);
    XSetErrorHandler(s_previous_handler);
    return !s_x_error;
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
    Window focus = None;
    int revert;
    Display *display = begin_x_calls();
    if (display != NULL)
    {
        XGetInputFocus(display, &focus, &revert);
        if (focus == None || focus == PointerRoot)
            focus = DefaultRootWindow(display);
        end_x_calls();
    }
    fprintf(stderr, "[user32] GetForegroundWindow() -> %p\n", (void *)focus);
    return (void *)focus;
}

int SetForegroundWindow(void *window)
{
    int result = 0;
    Display *display = begin_x_calls();
    Window top = (Window)window, root = None, parent = None, *children;
    unsigned int count;
    if (display != NULL)
    {
        /* As Windows brings the top-level window forward, the focus goes to the window that holds
           the given one whose parent is the root (a form's handle is a child of Mono's frame). */
        while (XQueryTree(display, top, &root, &parent, &children, &count))
        {
            if (children != NULL)
                XFree(children);
            if (parent == root || parent == None)
                break;
            top = parent;
        }
        XRaiseWindow(display, top);
        XSetInputFocus(display, top, RevertToParent, CurrentTime);
        result = end_x_calls();
    }
    fprintf(stderr, "[user32] SetForegroundWindow(%p) -> %d (top-level %p)\n", window, result, (void *)top);
    return result;
}

int AllowSetForegroundWindow(uint32_t process_id)
{
    fprintf(stderr, "[user32] AllowSetForegroundWindow(%d) -> 1\n", (int)process_id);
    return 1;
}

void *GetDesktopWindow(void)
{
    Window root = None;
    Display *display = begin_x_calls();
    if (display != NULL)
    {
        root = DefaultRootWindow(display);
        end_x_calls();
    }
    fprintf(stderr, "[user32] GetDesktopWindow() -> %p\n", (void *)root);
    return (void *)root;
}

void *GetShellWindow(void)
{
    fprintf(stderr, "[user32] GetShellWindow() -> (nil)\n");
    return NULL;
}

int GetWindowRect(void *window, RECT *rect)
{
    int result = 0;
    XWindowAttributes attributes;
    Window child;
    int left = 0, top = 0;
    Display *display = begin_x_calls();
    memset(rect, 0, sizeof(RECT));
    if (display != NULL)
    {
        result = XGetWindowAttributes(display, (Window)window, &attributes) &&
                 XTranslateCoordinates(display, (Window)window, attributes.root, 0, 0, &left, &top, &child);
        result = end_x_calls() && result;
    }
    if (result)
    {
        /* As on Windows the rectangle takes in the window's frame, here its X border. */
        rect->left = left - attributes.border_width;
        rect->top = top - attributes.border_width;
        rect->right = left + attributes.width + attributes.border_width;
        rect->bottom = top + attributes.height + attributes.border_width;
    }
    fprintf(stderr, "[user32] GetWindowRect(%p) -> %d (%d, %d, %d, %d)\n", window, result,
            rect->left, rect->top, rect->right, rect->bottom);
    return result;
}

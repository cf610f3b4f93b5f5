/*
 * Stand-in for the two functions of Windows' user32.dll that MessageBoxAutoClosing calls, on X11:
 * FindWindow finds a top-level window by its title, and SendMessage with WM_CLOSE asks that
 * window to close, as a window manager does (WM_DELETE_WINDOW). It is mapped for Mono only, by
 * the dllmap in SimC3K.exe.config; the build makes libuser32.so beside SimC3K.exe.
 */
#include <stdint.h>
#include <string.h>
#include <X11/Xatom.h>
#include <X11/Xlib.h>

#define WM_CLOSE 0x0010

static int has_title(Display *display, Window window, const char *title)
{
    Atom type;
    int format, same = 0;
    unsigned long count, rest;
    unsigned char *name = NULL;
    if (XGetWindowProperty(display, window, XInternAtom(display, "_NET_WM_NAME", False), 0, 1024, False,
                           XInternAtom(display, "UTF8_STRING", False), &type, &format, &count, &rest, &name) == Success && name)
    {
        same = strcmp((char *)name, title) == 0;
        XFree(name);
        if (same) return 1;
    }
    if (XFetchName(display, window, (char **)&name) && name)
    {
        same = strcmp((char *)name, title) == 0;
        XFree(name);
    }
    return same;
}

static Window find_window(Display *display, Window window, const char *title)
{
    Window root, parent, *children = NULL, found = 0;
    unsigned int count, i;
    if (has_title(display, window, title)) return window;
    if (!XQueryTree(display, window, &root, &parent, &children, &count)) return 0;
    for (i = 0; i < count && !found; i++) found = find_window(display, children[i], title);
    if (children) XFree(children);
    return found;
}

void *FindWindow(const char *class_name, const char *window_name)
{
    Display *display = XOpenDisplay(NULL);
    Window found = 0;
    (void)class_name;
    if (!display) return NULL;
    if (window_name) found = find_window(display, DefaultRootWindow(display), window_name);
    XCloseDisplay(display);
    return (void *)(uintptr_t)found;
}

intptr_t SendMessage(void *window, unsigned int message, void *w_param, void *l_param)
{
    Display *display;
    XEvent event;
    (void)w_param;
    (void)l_param;
    if (message != WM_CLOSE || !(display = XOpenDisplay(NULL))) return 0;
    memset(&event, 0, sizeof event);
    event.xclient.type = ClientMessage;
    event.xclient.window = (Window)(uintptr_t)window;
    event.xclient.message_type = XInternAtom(display, "WM_PROTOCOLS", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = (long)XInternAtom(display, "WM_DELETE_WINDOW", False);
    event.xclient.data.l[1] = CurrentTime;
    XSendEvent(display, (Window)(uintptr_t)window, False, NoEventMask, &event);
    XFlush(display);
    XCloseDisplay(display);
    return 0;
}

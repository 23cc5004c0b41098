/* Stand-in for Windows' user32.dll: the three calls that the programs import, over Xlib on the X display.
   Built as libuser32.so and libUser32.so by stubs/run. */
#include <string.h>
#include <X11/Xlib.h>

static Display *display;

static Window find(Window window, const char *title)
{
    Window root, parent, *children, found = 0;
    unsigned int count, i;
    char *name;

    if (XFetchName(display, window, &name)) {
        if (strcmp(name, title) == 0)
            found = window;
        XFree(name);
    }
    if (found || !XQueryTree(display, window, &root, &parent, &children, &count))
        return found;
    for (i = 0; i < count && !found; i++)
        found = find(children[i], title);
    if (children)
        XFree(children);
    return found;
}

/* The window whose name is lpWindowName, or 0; the class is not looked at. */
Window FindWindow(const char *lpClassName, const char *lpWindowName)
{
    if (!display && !(display = XOpenDisplay(NULL)))
        return 0;
    return find(DefaultRootWindow(display), lpWindowName);
}

/* 0 (SW_HIDE) unmaps the window, any other value maps it. */
int ShowWindow(Window hWnd, int nCmdShow)
{
    if (nCmdShow == 0)
        XUnmapWindow(display, hWnd);
    else
        XMapWindow(display, hWnd);
    XFlush(display);
    return 1;
}

/* WM_SYSCOMMAND with SC_CLOSE asks the window to close (WM_DELETE_WINDOW); other messages are ignored. */
int SendMessage(int hWnd, int Msg, int wParam, int lParam)
{
    XEvent event = { 0 };

    if (Msg != 0x112 || wParam != 0xF060)
        return 0;
    event.xclient.type = ClientMessage;
    event.xclient.window = hWnd;
    event.xclient.message_type = XInternAtom(display, "WM_PROTOCOLS", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = XInternAtom(display, "WM_DELETE_WINDOW", False);
    event.xclient.data.l[1] = CurrentTime;
    XSendEvent(display, hWnd, False, NoEventMask, &event);
    XFlush(display);
    return 0;
}

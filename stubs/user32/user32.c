/* Stand-in for user32.dll on Linux (libuser32.so): the calls UIRPACore imports, as X input through XTest (US keys). */
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <X11/extensions/XTest.h>
#include <ctype.h>
#include <string.h>
#include <unistd.h>

static Display *d;
/* Characters of each key, unshifted then shifted, and its virtual-key code. */
static const char keys[] = "0)1!2@3#4$5%6^7&8*9(;:=+,<-_.>/?`~[{\\|]}'\"", keyVk[] = "0123456789\xBA\xBB\xBC\xBD\xBE\xBF\xC0\xDB\xDC\xDD\xDE";
static const unsigned char specialVk[] = { 8, 9, 0x0D, 0x10, 0x11, 0x12, 0x1B, 0x23, 0x24, 0x2E, 0x5B };
static const KeySym specialSym[] = { XK_BackSpace, XK_Tab, XK_Return, XK_Shift_L, XK_Control_L, XK_Alt_L, XK_Escape, XK_End, XK_Home, XK_Delete, XK_Super_L };

static int ignore(Display *x, XErrorEvent *e) { return 0; }

__attribute__((constructor)) static void init_display(void)
{
    d = XOpenDisplay(NULL);
    XSetErrorHandler(ignore);
}

static KeySym keysym(unsigned char vk)
{
    const char *p = vk ? strchr(keyVk, vk) : NULL;
    const unsigned char *s = memchr(specialVk, vk, sizeof specialVk);
    if (isupper(vk) || vk == ' ') return tolower(vk);
    if (vk >= 0x70 && vk <= 0x7B) return XK_F1 + vk - 0x70;
    if (vk >= 0x25 && vk <= 0x28) return XK_Left + vk - 0x25;
    return p ? keys[2 * (p - keyVk)] : s ? specialSym[s - specialVk] : NoSymbol;
}

int SetCursorPos(int x, int y)
{
    XTestFakeMotionEvent(d, -1, x, y, 0);
    return XSync(d, False);
}

int GetCursorPos(int *point)
{
    Window root, child;
    int x, y;
    unsigned mask;
    return XQueryPointer(d, DefaultRootWindow(d), &root, &child, &point[0], &point[1], &x, &y, &mask);
}

void mouse_event(unsigned flags, int dx, int dy, int data, void *extra)
{
    for (int i = 0; i < 6; i++)
        if (flags & 2 << i) XTestFakeButtonEvent(d, "\1\1\3\3\2\2"[i], i % 2 == 0, 0);
    for (int n = 0; (flags & 0x800) && n < (data < 0 ? -data : data) / 60; n++)
        XTestFakeButtonEvent(d, data > 0 ? 4 : 5, n % 2 == 0, 0);
    XSync(d, False);
}

void keybd_event(unsigned char vk, unsigned char scan, unsigned flags, void *extra)
{
    XTestFakeKeyEvent(d, XKeysymToKeycode(d, keysym(vk)), !(flags & 2), 0);
    XSync(d, False);
    /* Mono needs time to see a modifier before the next input. */
    if ((vk >= 0x10 && vk <= 0x12) || vk == 0x5B) usleep(100000);
}

short VkKeyScan(unsigned char c)
{
    const char *p = c ? strchr(keys, c) : NULL;
    if (islower(c) || c == ' ') return toupper(c);
    if (isupper(c)) return 0x100 | c;
    return p ? (p - keys) % 2 << 8 | (unsigned char)keyVk[(p - keys) / 2] : -1;
}

int SetForegroundWindow(Window w)
{
    XRaiseWindow(d, w);
    XSetInputFocus(d, w, RevertToParent, CurrentTime);
    return XSync(d, False);
}

int PostMessage(Window w, unsigned msg, long wParam, long lParam)
{
    Window child;
    int x, y;
    short key = msg == 0x102 ? VkKeyScan(wParam) : wParam;
    if (msg >= 0x200 && msg <= 0x208) {
        XTranslateCoordinates(d, w, DefaultRootWindow(d), (short)lParam, (short)(lParam >> 16), &x, &y, &child);
        SetCursorPos(x, y);
        if (msg > 0x200) mouse_event(2 << ((msg - 0x201) / 3 * 2 + (msg - 0x201) % 3), 0, 0, 0, 0);
    } else if (msg == 0x102 && key != -1) {
        if (key & 0x100) keybd_event(0x10, 0, 0, 0);
        keybd_event(key, 0, 0, 0);
        keybd_event(key, 0, 2, 0);
        if (key & 0x100) keybd_event(0x10, 0, 2, 0);
    } else if (msg == 0x100 || msg == 0x101) {
        keybd_event(key, 0, msg == 0x101 ? 2 : 0, 0);
    }
    return 1;
}

/* Stand-in for the Windows desktop (user32.dll): the window calls that src/SystemClass.cs makes,
 * answered from the X display the program runs on (DISPLAY). Window handles are X window ids. */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/Xatom.h>
#include <X11/extensions/Xcomposite.h>

#define WS_POPUP 0x80000000u
#define WS_VISIBLE 0x10000000u

/* libgdiplus: an HDC from Graphics.GetHdc is the GpGraphics itself */
int GdipCreateFromHDC(void *hdc, void **graphics);
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
int GdipDrawImageI(void *graphics, void *image, int x, int y);
int GdipDisposeImage(void *image);
int GdipDeleteGraphics(void *graphics);
#define PixelFormat32bppARGB 0x26200A

typedef int (*EnumCallBack)(int hwnd, int lParam);

static Display *display;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int (*otherHandler)(Display *, XErrorEvent *);

/* A window may close between two calls: its errors are let pass, others go to the old handler. */
static int onError(Display *d, XErrorEvent *e)
{
	return d == display || !otherHandler ? 0 : otherHandler(d, e);
}

static Display *begin(void)
{
	pthread_mutex_lock(&lock);
	if (!display && (display = XOpenDisplay(NULL))) {
		otherHandler = XSetErrorHandler(onError);
		/* windows keep their pictures off screen, so that a covered one can still be captured */
		XCompositeRedirectSubwindows(display, DefaultRootWindow(display), CompositeRedirectAutomatic);
	}
	return display;
}

static void end(void)
{
	if (display) XSync(display, False);
	pthread_mutex_unlock(&lock);
}

int EnumWindows(EnumCallBack callback, int lParam)
{
	Display *d = begin();
	Window *list = NULL, root, parent;
	unsigned int count = 0;
	Atom type;
	int format;
	unsigned long items = 0, after;
	unsigned char *data = NULL;
	if (d) {
		root = DefaultRootWindow(d);
		if (XGetWindowProperty(d, root, XInternAtom(d, "_NET_CLIENT_LIST", False), 0, 65536, False, XA_WINDOW,
				&type, &format, &items, &after, &data) == Success && data && items) {
			count = items;
			list = malloc(count * sizeof(Window));
			memcpy(list, data, count * sizeof(Window));
		} else {
			Window *children = NULL;
			if (XQueryTree(d, root, &root, &parent, &children, &count) && count) {
				list = malloc(count * sizeof(Window));
				memcpy(list, children, count * sizeof(Window));
			}
			if (children) XFree(children);
		}
		if (data) XFree(data);
	}
	end();
	for (unsigned int i = 0; i < count; i++)
		if (!callback((int)list[i], lParam)) break;
	free(list);
	return 1;
}

/* Mono marks a borderless form by turning the decorations off in _MOTIF_WM_HINTS. */
static int undecorated(Display *d, Window h)
{
	Atom type;
	int format, result = 0;
	unsigned long items, after;
	unsigned char *data = NULL;
	if (XGetWindowProperty(d, h, XInternAtom(d, "_MOTIF_WM_HINTS", False), 0, 5, False, AnyPropertyType,
			&type, &format, &items, &after, &data) == Success && data && items >= 3)
		result = (((long *)data)[0] & 2) && ((long *)data)[2] == 0;
	if (data) XFree(data);
	return result;
}

unsigned int GetWindowLong(void *hwnd, int index)
{
	Display *d = begin();
	XWindowAttributes a;
	unsigned int style = 0;
	if (d && XGetWindowAttributes(d, (Window)hwnd, &a)) {
		if (a.map_state == IsViewable) style |= WS_VISIBLE;
		if (a.override_redirect || undecorated(d, (Window)hwnd)) style |= WS_POPUP;
	}
	end();
	return style;
}

int IsWindowVisible(void *hwnd)
{
	return (GetWindowLong(hwnd, -16) & WS_VISIBLE) != 0;
}

/* An HICON from the shell stand-in is a GDI+ image. */
int DestroyIcon(void *icon)
{
	return GdipDisposeImage(icon) == 0;
}

int SetForegroundWindow(void *hwnd)
{
	Display *d = begin();
	Window h = (Window)hwnd;
	if (d) {
		XEvent e;
		memset(&e, 0, sizeof e);
		e.xclient.type = ClientMessage;
		e.xclient.window = h;
		e.xclient.message_type = XInternAtom(d, "_NET_ACTIVE_WINDOW", False);
		e.xclient.format = 32;
		e.xclient.data.l[0] = 2;
		XSendEvent(d, DefaultRootWindow(d), False, SubstructureRedirectMask | SubstructureNotifyMask, &e);
		XRaiseWindow(d, h);
		XSetInputFocus(d, h, RevertToParent, CurrentTime);
	}
	end();
	return d != NULL;
}

/* The window's picture, drawn at the top left of the bitmap behind the HDC. */
int PrintWindow(void *hwnd, void *hdc, int flags)
{
	Display *d = begin();
	XWindowAttributes a;
	XImage *image = NULL;
	void *g = NULL, *bitmap = NULL;
	if (d && XGetWindowAttributes(d, (Window)hwnd, &a))
		image = XGetImage(d, (Window)hwnd, 0, 0, a.width, a.height, AllPlanes, ZPixmap);
	end();
	if (!image) return 0;
	if (image->bits_per_pixel == 32 && GdipCreateFromHDC(hdc, &g) == 0) {
		/* the fourth byte of an X pixel is unused: the picture is opaque */
		for (int y = 0; y < image->height; y++)
			for (int x = 0; x < image->width; x++)
				image->data[y * image->bytes_per_line + x * 4 + 3] = (char)0xFF;
		if (GdipCreateBitmapFromScan0(image->width, image->height, image->bytes_per_line, PixelFormat32bppARGB,
				image->data, &bitmap) == 0) {
			GdipDrawImageI(g, bitmap, 0, 0);
			GdipDisposeImage(bitmap);
		}
		GdipDeleteGraphics(g);
	}
	XDestroyImage(image);
	return bitmap != NULL;
}

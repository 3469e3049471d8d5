/* Stand-in for the Windows desktop (Shell32.dll): shell icons are the host's art, so every file
 * gets the same plain opaque placeholder, as a GDI+ image that Icon.FromHandle takes. */
#include <string.h>

int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
int GdipGetImageGraphicsContext(void *image, void **graphics);
int GdipGraphicsClear(void *graphics, unsigned int argb);
int GdipDeleteGraphics(void *graphics);
#define PixelFormat32bppARGB 0x26200A
#define SHGFI_SMALLICON 0x1

typedef struct {
	void *hIcon;
} SHFILEINFO;

int SHGetFileInfo(const char *path, unsigned int attributes, SHFILEINFO *info, unsigned int size, unsigned int flags)
{
	int side = flags & SHGFI_SMALLICON ? 16 : 32;
	void *bitmap = NULL, *g;
	memset(info, 0, size);
	if (GdipCreateBitmapFromScan0(side, side, 0, PixelFormat32bppARGB, NULL, &bitmap) != 0) return 0;
	if (GdipGetImageGraphicsContext(bitmap, &g) == 0) {
		GdipGraphicsClear(g, 0xFF3A6EA5);
		GdipDeleteGraphics(g);
	}
	info->hIcon = bitmap;
	return 1;
}

/* Stand-in for the Windows GDI (gdi32.dll) call that Mono's libgdiplus lacks. An HBITMAP from
 * Bitmap.GetHbitmap is a GDI+ image there, so deleting it disposes that image. */
int GdipDisposeImage(void *image);

int DeleteObject(void *handle)
{
	return GdipDisposeImage(handle) == 0;
}

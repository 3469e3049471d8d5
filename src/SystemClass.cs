/*
 * Wraps Win32 and shell calls that feed the scene: it reads the wallpaper and desktop folder from
 * the registry, extracts file icons, lists top-level windows, and captures window or screen
 * contents as bitmaps scaled to 1024 by 1024. Window enumeration runs through EnumWindows with an
 * instance callback that fills the shared EnumTmp list, so getWindowHandles and showAllWindows
 * each replace that list first and must not overlap. Captured images pass through ResizeImage,
 * which takes ownership of the source image and disposes it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Drawing;
using System.IO;
using Microsoft.Win32;
using System.Collections;

namespace sk.allanix.sphere
	{
	public class SystemClass
		{
		/// <summary>
		/// Signature for EnumWindows callbacks; returning true lets enumeration go on to the next
		/// window.
		/// </summary>
		public delegate bool EnumCallBack(int hwnd, int lParam); 

		/// <summary>
		/// Index passed to GetWindowLong so that it returns a window's style bits, as WindowStyle
		/// uses it.
		/// </summary>
		public const int GWL_STYLE					 = (-16); 
		// constants for HwndFlags (from WINUSER.H)
		[FlagsAttribute]
		public enum WindowStyleFlags : uint
		 {
		   WS_OVERLAPPED			 = 0x00000000,
		   WS_POPUP					 = 0x80000000,
		   WS_CHILD					 = 0x40000000,
		   WS_MINIMIZE				 = 0x20000000,
		   WS_VISIBLE				 = 0x10000000,
		   WS_DISABLED				 = 0x08000000,
		   WS_CLIPSIBLINGS			 = 0x04000000,
		   WS_CLIPCHILDREN			 = 0x02000000,
		   WS_MAXIMIZE				 = 0x01000000,
		   WS_BORDER				 = 0x00800000,
		   WS_DLGFRAME				 = 0x00400000,
		   WS_VSCROLL				 = 0x00200000,
		   WS_HSCROLL				 = 0x00100000,
		   WS_SYSMENU				 = 0x00080000,
		   WS_THICKFRAME			 = 0x00040000,
		   WS_GROUP					 = 0x00020000,
		   WS_TABSTOP				 = 0x00010000,
		   WS_MINIMIZEBOX			 = 0x00020000,
		   WS_MAXIMIZEBOX			 = 0x00010000,
		 }
		 private enum SHGFI
			{
			SmallIcon	= 0x000000001,
			OpenIcon	= 0x000000002,
			LargeIcon	= 0x000000000,
			Icon 		= 0x000000100,
			DisplayName = 0x000000200,
			Typename	= 0x000000400,
			SysIconIndex = 0x000004000,
			LinkOverlay	= 0x000008000,
			UseFileAttributes = 0x00010,
			}
		[DllImport("gdi32.dll")]
		    public static extern bool BitBlt(IntPtr hdcDst, int xDst, int yDst, int cx, int cy, 
				IntPtr hdcSrc, int xSrc, int ySrc, uint ulRop);


		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hIcon);

		[DllImport("user32.dll")]
		public static extern bool PrintWindow(IntPtr window, IntPtr hDest, int flag);

		[DllImport("user32.dll")]
		private static extern int FindWindow(string _ClassName, string _WindowName);
		
		[DllImport("user32.dll")]
		public static extern int EnumWindows(EnumCallBack x, int y);

		[DllImport("user32.dll")]
		public static extern void GetWindowText(int h, StringBuilder s, int nMaxCount);

		[DllImport("user32.dll")]
		public static extern void GetClassName(int h, StringBuilder s, int nMaxCount);

		[DllImport("user32.dll")]
		public static extern int IsWindowVisible(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern int BringWindowToTop(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern int SetForegroundWindow(IntPtr hWnd);
		
		[DllImport("user32.dll")]
		public static extern int IsIconic(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern int IsZoomed(IntPtr hwnd);

		[DllImport("user32",CharSet=CharSet.Auto)]
		public  static extern uint GetWindowLong(IntPtr hwnd,int nIndex);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

		[DllImport("Shell32.dll", CharSet = CharSet.Auto)]
		private static extern int SHGetFileInfo(string pszPath, uint dwFileAttributes, out SHFILEINFO psfi, uint cbfileInfo, SHGFI uFlags);



		/// <summary>
		/// Managed mirror of the native shell file-info struct; the two strings are fixed inline
		/// buffers, so Marshal.SizeOf reports the size the native call expects, and the bool
		/// constructor only sets every field before the out call.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)] 
		private struct SHFILEINFO 
			{
			public SHFILEINFO(bool b)
			{
			hIcon = System.IntPtr.Zero; iIcon = 0; dwAttributes = 0; szDisplayName = ""; szTypeName = "";
			}
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szDisplayName; 
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szTypeName;
			}


    	/// <summary>
    	/// Size of the last bitmap captured by getWindow before scaling; for example, an 800 by 600
    	/// visible area gives 808 by 625.
    	/// </summary>
    	public int lastX;
		public int lastY;
		/// <summary>
		/// Handle of the host form, which EnumWindowCallBack leaves out of the window list.
		/// </summary>
		public IntPtr myHwnd;


		



		/// <summary>
		/// Scratch list filled by the enumeration callbacks and replaced at the start of each
		/// enumeration.
		/// </summary>
		protected ArrayList EnumTmp;
		
		public static String getWallPaper()
			{
			 using(RegistryKey key = Registry.CurrentUser.OpenSubKey("Control Panel\\Desktop"))
			 return (string)key.GetValue("Wallpaper");
			}
		public static string getDesktopPath()
			{
			 using(RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders"))
			 return (string)key.GetValue("Desktop");
			}	
		/// <summary>
		/// Asks the shell for a path's icon, small or large and optionally in its open state,
		/// copies it into a new Bitmap, and then destroys the native icon handle, which the Bitmap
		/// no longer needs.
		/// </summary>
		public static Bitmap GetIcon(string strPath, bool bSmall,bool bOpen)
			{
			SHFILEINFO info = new SHFILEINFO(true);
			int cbFileInfo = Marshal.SizeOf(info);
			SHGFI flags;
			if (bSmall)
			{
				flags =  SHGFI.Icon | SHGFI.SmallIcon ;
			}
			else
			{
				flags =  SHGFI.Icon | SHGFI.LargeIcon;
			}
	
			if( bOpen ) flags=flags|SHGFI.OpenIcon;
			
			SHGetFileInfo(strPath, 256, out info, (uint)cbFileInfo,flags);
			
			Icon icon = Icon.FromHandle(info.hIcon);
			Bitmap img= icon.ToBitmap();
			DestroyIcon(info.hIcon);
			// Flipped vertically, the same way getWindow flips its captures.
			img.RotateFlip(RotateFlipType.RotateNoneFlipY);
			
			return img;
			}
	public void showTaskBar()
		{
		int hProgMan;
		// Looks up the window of class Shell_TrayWnd and raises it above other windows.
		hProgMan = FindWindow("Shell_TrayWnd", null);
		BringWindowToTop(new IntPtr( hProgMan ));
		}
	public	ArrayList getWindowHandles()
			{
			EnumTmp=new ArrayList();
			// EnumWindows calls the callback once for each top-level window before it returns, so
			// EnumTmp is complete at this point.
			EnumWindows( new EnumCallBack( this.EnumWindowCallBack ), 0 ); 
			return EnumTmp;
			}

   	public bool EnumWindowCallBack( int hwnd, int lParam ) 
		{ 
		  IntPtr h= (IntPtr)hwnd;
		  WindowStyleFlags style=WindowStyle(h);
		  
		  // Keeps only windows that are not this form, are visible, and have neither the minimize
		  // bit nor the popup bit set.
		  if(myHwnd!=h && IsWindowVisible(h)==1 && ((style & WindowStyleFlags.WS_MINIMIZE)==0) && ((style & WindowStyleFlags.WS_POPUP)==0) )
		  	{
		  	 EnumTmp.Add(h);
		  	 }
		  
		 
		  return true; 
		}	
	public System.IO.FileInfo[] getDesktopIcons()
			{
			System.IO.DirectoryInfo desktop=new System.IO.DirectoryInfo(getDesktopPath());
			return desktop.GetFiles();
			}

 	public ArrayList showAllWindows()
			{
			EnumTmp=new ArrayList();
			// This callback only brings each window to the foreground and adds nothing, so the
			// list returned here is always empty.
			EnumWindows( new EnumCallBack( this.EnumWindowCallBack2 ), 0 ); 
			return EnumTmp;
			}

   	public bool EnumWindowCallBack2( int hwnd, int lParam ) 
		{ 
		  IntPtr h= (IntPtr)hwnd;
		  
		  SetForegroundWindow(h);
		 
		  return true; 
		}	

	public WindowStyleFlags WindowStyle(IntPtr handle)
		{
  		 // With GWL_STYLE, GetWindowLong returns the style bits, which are cast directly to the
  		 // flags enum.
  		 return (WindowStyleFlags)GetWindowLong(handle, GWL_STYLE);
		}
 	
	public Bitmap getWindow(IntPtr handle)
			{
			try{
				Graphics g1=Graphics.FromHwnd(handle);
				// The bitmap is the visible area widened by 8 pixels and made 25 pixels taller.
				Bitmap pc=new Bitmap( (int)(g1.VisibleClipBounds.Width+8), (int)(g1.VisibleClipBounds.Height+25),g1);
				Graphics g2=Graphics.FromImage(pc);
				
				lastX=pc.Width;
				lastY=pc.Height;
				IntPtr hdc2  = g2.GetHdc();
				
				// PrintWindow renders the window into the bitmap through its device context, and
				// that context is released before the Graphics objects are disposed.
				PrintWindow(handle,hdc2,0);
				g2.ReleaseHdc(hdc2);
				g2.Dispose();
				g1.Dispose();
				// Stretched to 1024 by 1024 whatever the aspect ratio, then flipped vertically.
				Image img=ResizeImage(pc,1024,1024);
				img.RotateFlip(RotateFlipType.RotateNoneFlipY);
				pc.Dispose();
				return (Bitmap)img;
				}
			catch(Exception e)
				{
				// Any failure is written to the console and the method returns null, so callers
				// must handle a missing image.
				Console.WriteLine(e);
				}
			return null;
			}

	public Bitmap getScreen()
			{
			// A zero handle gives a Graphics for the whole screen, and its visible bounds set the
			// bitmap size.
			Graphics g1=Graphics.FromHwnd((IntPtr)0);
			Bitmap newpc=new Bitmap( (int)(g1.VisibleClipBounds.Width), (int)(g1.VisibleClipBounds.Height),g1);
			Graphics newg=Graphics.FromImage(newpc);
			IntPtr hdc3  = g1.GetHdc();
			IntPtr hdc2  = newg.GetHdc();
			// 0x00CC0020 is the GDI SRCCOPY raster operation, a straight pixel copy from the
			// screen into the bitmap.
			BitBlt(hdc2, 0, 0, newpc.Width, newpc.Height, hdc3, 0 ,0, 0x00CC0020);
			newg.ReleaseHdc(hdc2);
			newg.Dispose();
			g1.ReleaseHdc(hdc3);
			g1.Dispose();
			Image img=ResizeImage(newpc,1024,1024);
			// Unlike getWindow, this method does not flip the screen image.
			return (Bitmap)img;
			}

	public static Image ResizeImage(Image img,int width, int height)
		{
  		Bitmap newpc=new Bitmap( width,height);
		// The blank target passes through a GDI bitmap handle, which is deleted after
		// Image.FromHbitmap has built its own image from it.
		IntPtr hbitmap=newpc.GetHbitmap();
		Image img2= Image.FromHbitmap(hbitmap);
		DeleteObject(hbitmap);
		newpc.Dispose();
    	Graphics newg=Graphics.FromImage(img2);
    	newg.DrawImage(img,0,0, width,height);
		newg.Dispose();
		// The source image is disposed here, so callers must not use it after this call.
		img.Dispose();
		
		return img2;
		}



		}
	}

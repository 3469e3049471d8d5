/*
 * Sets up the view the way the program does and gives tests access to it. TestVis turns test calls
 * into the view's protected mouse and key handlers. Desktop writes desktop files and registry
 * values, hosts the view, and then reads GL state straight from libGL, libGLU and X11. The test's
 * thread must pump WinForms messages for the view and forms to move on, so most steps end in Pump
 * or Until.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CsGL.OpenGL;
using Microsoft.Win32;
using sk.allanix.sphere;
using sk.allanix.sphere.environment;

namespace Sphere.Tests
{
	/// <summary>The view's protected handlers and state.</summary>
	public class TestVis : Vis
	{
		public bool Wallpaper { get { return wallpaperOn; } }
		public bool ThreadOn { get { return threadOn; } }
		public Element Selected { get { return selected; } }

		/// <summary>
		/// Down presses with one click at a point, Up releases at (0,0), Drag moves with no clicks,
		/// and Wheel carries the delta, 120 for one notch.
		/// </summary>
		public void Down(MouseButtons button, System.Drawing.Point p) { OnMouseDown(new MouseEventArgs(button, 1, p.X, p.Y, 0)); }
		public void Up(MouseButtons button) { OnMouseUp(new MouseEventArgs(button, 1, 0, 0, 0)); }
		public void Drag(MouseButtons button, int x, int y) { OnMouseMove(new MouseEventArgs(button, 0, x, y, 0)); }
		public void Wheel(int delta) { OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta)); }
		public void DoubleClick() { OnDoubleClick(EventArgs.Empty); }
		public void Key(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
	}

	/// <summary>A view set up as MainForm sets it up, on a borderless 800x600 form, with the
	/// registry's desktop folder and wallpaper set first.</summary>
	public class Desktop : IDisposable
	{
		public readonly Form form = new Form();
		public readonly TestVis view = new TestVis();
		/// <summary>
		/// Field initializers run before the constructor body, so the folder exists when the files
		/// are written.
		/// </summary>
		public readonly string folder = Folder();

		public Desktop(string wallpaper = null, params string[] files)
		{
			// Each file is a shell script that, when run, creates its own path plus .opened.
			foreach (string f in files) File.WriteAllText(Path.Combine(folder, f), "#!/bin/sh\ntouch \"$0.opened\"\n");
			SetRegistry(folder, wallpaper);
			form.FormBorderStyle = FormBorderStyle.None;
			form.ClientSize = new Size(800, 600);
			view.introscreen = new Intro();
			view.introscreen.Show();
			Application.DoEvents();
			// Reading form.Handle creates the form's window before the view is placed in it.
			view.sys.myHwnd = form.Handle;
			view.Parent = form;
			view.Dock = DockStyle.Fill;
			form.Show();
			// This lets handle creation, painting and the view's start-up run before the test
			// looks.
			Pump(500);
		}

		/// <summary>
		/// Looks up the panel whose id is the form's top-level X window.
		/// </summary>
		public Element Window(Form f) { return view.env.getObject(TopLevel(f).ToInt32()); }

		/// <summary>Where an element's middle is on the view, from the matrices that glDraw leaves.</summary>
		public System.Drawing.Point PointOf(Element e)
		{
			// Draws a frame first, so the matrices read back are the ones glDraw leaves on this
			// thread's context.
			view.glDraw();
			double[] model = new double[16], projection = new double[16];
			int[] viewport = new int[4];
			glGetDoublev(0x0BA6, model);
			glGetDoublev(0x0BA7, projection);
			GL.glGetIntegerv(OpenGL.GL_VIEWPORT, viewport);
			sk.allanix.sphere.environment.Point m = e.getMiddle();
			double x, y, z;
			gluProject(m.x, m.y, m.z, model, projection, viewport, out x, out y, out z);
			// gluProject counts y from the bottom and WinForms counts from the top, so with a
			// viewport 600 high, y 100 becomes 500.
			return new System.Drawing.Point((int)x, viewport[3] - (int)y);
		}

		/// <summary>Width and height of the texture that glDraw uploaded for an element.</summary>
		public int[] TextureSize(int id)
		{
			int width, height;
			// Uses the element id as the GL texture name and leaves that texture bound.
			OpenGL.glBindTexture(OpenGL.GL_TEXTURE_2D, (uint)id);
			glGetTexLevelParameteriv(OpenGL.GL_TEXTURE_2D, 0, 0x1000, out width);
			glGetTexLevelParameteriv(OpenGL.GL_TEXTURE_2D, 0, 0x1001, out height);
			return new[] { width, height };
		}

		/// <summary>Mean red and blue of the drawn frame's lower left 100x100 pixels.</summary>
		public int[] MeanRedBlue()
		{
			view.glDraw();
			byte[] rgba = new byte[100 * 100 * 4];
			// GL reads rows from the bottom, so (0,0) is the frame's lower left corner; bytes 0
			// and 2 of each 4-byte pixel are summed.
			glReadPixels(0, 0, 100, 100, 0x1908, OpenGL.GL_UNSIGNED_BYTE, rgba);
			int red = 0, blue = 0;
			for (int i = 0; i < rgba.Length; i += 4) { red += rgba[i]; blue += rgba[i + 2]; }
			// An integer mean over 10000 pixels: an all-red corner gives 2550000 / 10000 = 255.
			return new[] { red / 10000, blue / 10000 };
		}

		public void Dispose()
		{
			// The view's thread is stopped before its form is disposed.
			view.disableThread();
			form.Dispose();
			Pump(250);
		}

		public static string Folder()
		{
			// Each call makes a new folder, so tests never share files; the folder is not deleted
			// here.
			string folder = Path.Combine(Path.GetTempPath(), "sphere-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static void SetRegistry(string desktop, string wallpaper)
		{
			Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders").SetValue("Desktop", desktop);
			RegistryKey key = Registry.CurrentUser.CreateSubKey("Control Panel\\Desktop");
			// Null removes the value, and false keeps a missing value from throwing.
			if (wallpaper == null) key.DeleteValue("Wallpaper", false);
			else key.SetValue("Wallpaper", wallpaper);
		}

		public static void Pump(int milliseconds)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < milliseconds)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		/// <summary>Pumps until the condition holds, for at most five seconds.</summary>
		public static bool Until(Func<bool> condition)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < 5000)
			{
				// The condition is checked before each 50 ms pump, so the call returns true as
				// soon as it holds.
				if (condition()) return true;
				Pump(50);
			}
			return false;
		}

		public static Form Show(FormBorderStyle border, bool visible = true)
		{
			Form f = new Form();
			f.FormBorderStyle = border;
			f.ClientSize = new Size(300, 200);
			// A hidden form still gets a handle later, when TopLevel reads f.Handle.
			f.Visible = visible;
			Pump(300);
			return f;
		}

		/// <summary>A Mono form's handle is its inner X window; the top-level window is its parent.</summary>
		public static IntPtr TopLevel(Form f)
		{
			IntPtr root, parent, children;
			uint count;
			XQueryTree(display, f.Handle, out root, out parent, out children, out count);
			return parent;
		}

		public static IntPtr Focus()
		{
			IntPtr focus;
			int revert;
			XGetInputFocus(display, out focus, out revert);
			return focus;
		}

		/// <summary>
		/// The harness's own X connection, opened once from the DISPLAY variable and separate from
		/// Mono's.
		/// </summary>
		static readonly IntPtr display = XOpenDisplay(IntPtr.Zero);
		[DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out uint count);
		[DllImport("libX11.so.6")] static extern int XGetInputFocus(IntPtr display, out IntPtr focus, out int revert);
		[DllImport("libGL.so.1")] static extern void glGetDoublev(uint name, double[] values);
		[DllImport("libGL.so.1")] static extern void glGetTexLevelParameteriv(uint target, int level, uint name, out int value);
		[DllImport("libGL.so.1")] static extern void glReadPixels(int x, int y, int width, int height, uint format, uint type, byte[] pixels);
		[DllImport("libGLU.so.1")] static extern int gluProject(double x, double y, double z, double[] model, double[] projection, int[] viewport, out double wx, out double wy, out double wz);
	}
}

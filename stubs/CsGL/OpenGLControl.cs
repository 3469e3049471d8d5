// Stand-in for the CsGL library: a WinForms control that draws with a GLX context of Mesa's on its
// own X window.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CsGL.OpenGL
{
	public abstract class OpenGLControl : UserControl
	{
		[DllImport("libX11.so.6")] static extern int XDefaultScreen(IntPtr display);
		[DllImport("libGL.so.1")] static extern IntPtr glXChooseVisual(IntPtr display, int screen, int[] attributes);
		[DllImport("libGL.so.1")] static extern IntPtr glXCreateContext(IntPtr display, IntPtr visual, IntPtr share, bool direct);
		[DllImport("libGL.so.1")] static extern bool glXMakeCurrent(IntPtr display, IntPtr drawable, IntPtr context);
		[DllImport("libGL.so.1")] static extern IntPtr glXGetCurrentContext();
		[DllImport("libGL.so.1")] static extern void glXSwapBuffers(IntPtr display, IntPtr drawable);

		// GLX_RGBA, GLX_DOUBLEBUFFER, GLX_DEPTH_SIZE 16, None
		static readonly int[] attributes = { 4, 5, 12, 16, 0 };

		IntPtr display, context;
		bool resized;

		protected OpenGLControl()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw, true);
		}

		protected virtual void InitGLContext()
		{
		}

		public abstract void glDraw();

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// Mono's own X connection: GL's requests then come in order after Mono's own, such as
			// the window's resizes.
			display = (IntPtr)Type.GetType("System.Windows.Forms.XplatUIX11, System.Windows.Forms")
				.GetField("DisplayHandle", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			context = glXCreateContext(display, glXChooseVisual(display, XDefaultScreen(display), attributes), IntPtr.Zero, true);
			MakeCurrent();
			InitGLContext();
			OnSizeChanged(EventArgs.Empty);
		}

		/// <summary>The context goes to the thread that draws, where it is not current yet.</summary>
		void MakeCurrent()
		{
			if (glXGetCurrentContext() != context)
				glXMakeCurrent(display, Handle, context);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			if (context == IntPtr.Zero) return;
			MakeCurrent();
			OpenGL.glViewport(0, 0, Width, Height);
			resized = true;
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (context == IntPtr.Zero) return;
			MakeCurrent();
			glDraw();
			glXSwapBuffers(display, Handle);
			// Mesa reads the window's new size only after a swap: the first frame after a resize
			// is drawn once more.
			if (resized)
				Invalidate();
			resized = false;
		}
	}
}

// Stand-in for the CsGL library: the GL, GLU and GLUT calls that src/Vis.cs makes, handed on to
// Mesa's libGL and libGLU.
using System;
using System.Runtime.InteropServices;

namespace CsGL.OpenGL
{
	public class OpenGL
	{
		const string Lib = "libGL.so.1";

		public const uint GL_DEPTH_BUFFER_BIT = 0x0100, GL_COLOR_BUFFER_BIT = 0x4000;
		public const uint GL_QUADS = 0x0007, GL_LEQUAL = 0x0203;
		public const uint GL_DEPTH_TEST = 0x0B71, GL_VIEWPORT = 0x0BA2, GL_BLEND = 0x0BE2, GL_ALPHA_TEST = 0x0BC0;
		public const uint GL_PERSPECTIVE_CORRECTION_HINT = 0x0C50, GL_NICEST = 0x1102;
		public const uint GL_TEXTURE_2D = 0x0DE1, GL_UNSIGNED_BYTE = 0x1401, GL_SMOOTH = 0x1D01;
		public const uint GL_MODELVIEW = 0x1700, GL_PROJECTION = 0x1701;
		public const uint GL_RENDER = 0x1C00, GL_SELECT = 0x1C02;
		public const uint GL_S = 0x2000, GL_T = 0x2001, GL_TEXTURE_GEN_MODE = 0x2500, GL_SPHERE_MAP = 0x2402;
		public const uint GL_LINEAR = 0x2601, GL_TEXTURE_MAG_FILTER = 0x2800, GL_TEXTURE_MIN_FILTER = 0x2801;
		public const uint GL_SRC_ALPHA = 0x0302, GL_ONE_MINUS_SRC_ALPHA = 0x0303, GL_GREATER = 0x0204;
		public const uint GL_RGBA8 = 0x8058, GL_BGRA_EXT = 0x80E1;
		public const uint GL_ENABLE_BIT = 0x2000;

		[DllImport(Lib)] public static extern void glClearDepth(double depth);
		[DllImport(Lib)] public static extern void glClearColor(float r, float g, float b, float a);
		[DllImport(Lib)] public static extern void glClear(uint mask);
		[DllImport(Lib)] public static extern void glEnable(uint cap);
		[DllImport(Lib)] public static extern void glDepthFunc(uint func);
		[DllImport(Lib)] public static extern void glHint(uint target, uint mode);
		[DllImport(Lib)] public static extern void glViewport(int x, int y, int width, int height);
		[DllImport(Lib)] public static extern void glMatrixMode(uint mode);
		[DllImport(Lib)] public static extern void glLoadIdentity();
		[DllImport(Lib)] public static extern void glPushMatrix();
		[DllImport(Lib)] public static extern void glPopMatrix();
		[DllImport(Lib)] public static extern void glTranslatef(float x, float y, float z);
		[DllImport(Lib)] public static extern void glRotatef(float angle, float x, float y, float z);
		[DllImport(Lib)] public static extern void glScaled(double x, double y, double z);
		[DllImport(Lib)] public static extern void glColor3f(float r, float g, float b);
		[DllImport(Lib)] public static extern void glBegin(uint mode);
		[DllImport(Lib)] public static extern void glEnd();
		[DllImport(Lib)] public static extern void glVertex3f(float x, float y, float z);
		[DllImport(Lib)] public static extern void glTexCoord2f(float s, float t);
		[DllImport(Lib)] public static extern void glBindTexture(uint target, uint texture);
		[DllImport(Lib)] public static extern void glTexGeni(uint coord, uint pname, uint param);
		[DllImport(Lib)] public static extern void glInitNames();
		[DllImport(Lib)] public static extern void glPushName(uint name);
		[DllImport(Lib)] public static extern void glPopName();
		[DllImport(Lib)] public static extern int glRenderMode(uint mode);
		[DllImport(Lib)] internal static extern void glSelectBuffer(int size, IntPtr buffer);
		[DllImport(Lib)] internal static extern void glPushAttrib(uint mask);
		[DllImport(Lib)] internal static extern void glPopAttrib();
		[DllImport(Lib)] internal static extern void glBlendFunc(uint sfactor, uint dfactor);
		[DllImport(Lib)] internal static extern void glAlphaFunc(uint func, float reference);
		[DllImport(Lib)] internal static extern void glGenTextures(int n, out uint texture);
	}

	/// <summary>The calls that Vis makes through GL: arrays, pick matrix and texture upload.</summary>
	public class GL
	{
		static GCHandle selectBuffer;

		[DllImport("libGL.so.1")] public static extern void glGetIntegerv(uint pname, int[] values);
		[DllImport("libGL.so.1")] public static extern void glTexImage2D(uint target, int level, uint internalFormat, int width, int height, int border, uint format, uint type, IntPtr pixels);
		[DllImport("libGL.so.1")] public static extern void glTexParameteri(uint target, uint pname, uint param);
		[DllImport("libGLU.so.1")] public static extern void gluPickMatrix(double x, double y, double width, double height, int[] viewport);

		/// <summary>GL writes the hits into the buffer later, at glRenderMode, so it stays pinned
		/// until the next buffer is given.</summary>
		public static void glSelectBuffer(int size, uint[] buffer)
		{
			if (selectBuffer.IsAllocated) selectBuffer.Free();
			selectBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			OpenGL.glSelectBuffer(size, selectBuffer.AddrOfPinnedObject());
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct GLUquadric
	{
		IntPtr handle;
	}

	public class GLU
	{
		const string Lib = "libGLU.so.1";
		internal const uint GLU_LINE = 100011;

		[DllImport(Lib)] public static extern void gluPerspective(double fovy, double aspect, double zNear, double zFar);
		[DllImport(Lib)] public static extern GLUquadric gluNewQuadric();
		[DllImport(Lib)] public static extern void gluQuadricNormals(GLUquadric quad, uint normal);
		[DllImport(Lib)] public static extern void gluQuadricTexture(GLUquadric quad, int texture);
		[DllImport(Lib)] public static extern void gluSphere(GLUquadric quad, double radius, int slices, int stacks);
		[DllImport(Lib)] internal static extern void gluQuadricDrawStyle(GLUquadric quad, uint draw);
		[DllImport(Lib)] public static extern void gluDeleteQuadric(GLUquadric quad);
	}

	public class GLUT
	{
		/// <summary>A wire sphere drawn by a GLU quadric in line style, which needs no GLUT window.</summary>
		public static void glutWireSphere(double radius, int slices, int stacks)
		{
			GLUquadric q = GLU.gluNewQuadric();
			GLU.gluQuadricDrawStyle(q, GLU.GLU_LINE);
			GLU.gluSphere(q, radius, slices, stacks);
			GLU.gluDeleteQuadric(q);
		}
	}
}

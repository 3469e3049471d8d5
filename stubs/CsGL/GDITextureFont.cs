// Stand-in for the CsGL library: text drawn by System.Drawing into a texture, one per string.
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;

namespace CsGL.OpenGL
{
	public class GDITextureFont
	{
		Font font;
		Hashtable textures = new Hashtable();

		class Texture
		{
			public uint name;
			public int width, height;
		}

		public GDITextureFont(Font font)
		{
			this.font = font;
		}

		/// <summary>Puts the text on a quad at the current origin, one unit per pixel.</summary>
		public void DrawString(string text)
		{
			Texture t = (Texture)textures[text];
			if (t == null)
				textures[text] = t = Upload(text);
			OpenGL.glPushAttrib(OpenGL.GL_ENABLE_BIT | OpenGL.GL_COLOR_BUFFER_BIT);
			OpenGL.glEnable(OpenGL.GL_BLEND);
			OpenGL.glBlendFunc(OpenGL.GL_SRC_ALPHA, OpenGL.GL_ONE_MINUS_SRC_ALPHA);
			OpenGL.glEnable(OpenGL.GL_ALPHA_TEST);
			OpenGL.glAlphaFunc(OpenGL.GL_GREATER, 0.1f);
			OpenGL.glBindTexture(OpenGL.GL_TEXTURE_2D, t.name);
			OpenGL.glBegin(OpenGL.GL_QUADS);
			// The bitmap's first row, the top of the text, is the texture's t = 0.
			OpenGL.glTexCoord2f(0, 1); OpenGL.glVertex3f(0, 0, 0);
			OpenGL.glTexCoord2f(1, 1); OpenGL.glVertex3f(t.width, 0, 0);
			OpenGL.glTexCoord2f(1, 0); OpenGL.glVertex3f(t.width, t.height, 0);
			OpenGL.glTexCoord2f(0, 0); OpenGL.glVertex3f(0, t.height, 0);
			OpenGL.glEnd();
			OpenGL.glPopAttrib();
		}

		Texture Upload(string text)
		{
			Texture t = new Texture();
			using (Bitmap measure = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(measure))
			{
				SizeF size = g.MeasureString(text, font);
				t.width = (int)size.Width + 1;
				t.height = (int)size.Height + 1;
			}
			using (Bitmap image = new Bitmap(t.width, t.height, PixelFormat.Format32bppArgb))
			{
				using (Graphics g = Graphics.FromImage(image))
					g.DrawString(text, font, Brushes.White, 0, 0);
				BitmapData data = image.LockBits(new Rectangle(0, 0, t.width, t.height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				OpenGL.glGenTextures(1, out t.name);
				OpenGL.glBindTexture(OpenGL.GL_TEXTURE_2D, t.name);
				GL.glTexImage2D(OpenGL.GL_TEXTURE_2D, 0, OpenGL.GL_RGBA8, t.width, t.height, 0, OpenGL.GL_BGRA_EXT, OpenGL.GL_UNSIGNED_BYTE, data.Scan0);
				GL.glTexParameteri(OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_MIN_FILTER, OpenGL.GL_LINEAR);
				GL.glTexParameteri(OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_MAG_FILTER, OpenGL.GL_LINEAR);
				image.UnlockBits(data);
			}
			return t;
		}
	}
}

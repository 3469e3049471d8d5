/*
 * Checks the program end to end. One test starts it as a separate mono process and reads its
 * start-up report from standard output. The others build Desktop views over fresh temporary
 * folders and assert on the elements, textures and drawn pixels that result, and they also call
 * two SystemClass helpers directly. Each Desktop rewrites the registry's desktop folder and
 * wallpaper values, so every test sets up its own folder and disposes the desktops and forms it
 * made.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using sk.allanix.sphere;
using sk.allanix.sphere.environment;
using Xunit;

namespace Sphere.Tests
{
	public class DesktopTests
	{
		[Fact]
		public void ProgramStartsAndReportsEachStep()
		{
			// This is done before the start, so the child process finds an empty desktop folder
			// and no wallpaper value.
			Desktop.SetRegistry(Desktop.Folder(), null);
			Process p = Process.Start(new ProcessStartInfo("mono", typeof(MainForm).Assembly.Location) { UseShellExecute = false, RedirectStandardOutput = true });
			List<string> lines = new List<string>();
			// The program keeps running after it reports its start, so it is killed in finally
			// even when the read fails.
			try
			{
				string line;
				// The loop stops at the start line or at the end of the stream; a child that exits
				// early leaves line null and fails the next assertion.
				while ((line = p.StandardOutput.ReadLine()) != null && line != "Sphere started...")
					lines.Add(line);
				Assert.Equal("Sphere started...", line);
			}
			finally { p.Kill(); }
			// Other output may come between these lines; only lines starting with Initializing or
			// Running are compared, and their order counts.
			Assert.Equal(new[] { "Initializing .NET...", "Initializing OpenGL...", "Initializing environment...", "Running threads..." },
				lines.Where(l => l.StartsWith("Initializing") || l.StartsWith("Running")));
		}

		[Fact]
		public void WallpaperCoversTheSphereElseAWireSphere()
		{
			string red = Path.Combine(Desktop.Folder(), "red.png");
			using (Bitmap b = new Bitmap(64, 64))
			{
				using (Graphics g = Graphics.FromImage(b)) g.Clear(Color.Red);
				b.Save(red, ImageFormat.Png);
			}
			using (Desktop d = new Desktop(red))
			{
				Assert.True(d.view.Wallpaper);
				// A red wallpaper is expected to fill the lower left corner, giving a mean red of
				// 255 and a mean blue of 0.
				Assert.Equal(new[] { 255, 0 }, d.MeanRedBlue());
			}
			// A null wallpaper deletes the registry value, and the second path names a file that
			// does not exist; both must leave the wallpaper off, with little red in that corner.
			foreach (string wallpaper in new[] { null, Path.Combine(Desktop.Folder(), "missing.png") })
				using (Desktop d = new Desktop(wallpaper))
				{
					Assert.False(d.view.Wallpaper);
					Assert.True(d.MeanRedBlue()[0] < 40);
				}
		}

		[Fact]
		public void DesktopFilesBecomeIconsNamedWithoutTheLinkEnding()
		{
			using (Desktop d = new Desktop(null, "something.lnk", "notes.txt"))
			{
				// The icons are ordered by name, so the folder's listing order does not matter;
				// the .lnk ending is expected to be cut off, while other endings stay.
				Element[] icons = d.view.env.elements.Cast<Element>().Where(e => e.type == Element.CONST_TYPEICON).OrderBy(e => e.name).ToArray();
				Assert.Equal(new[] { "notes.txt", "something" }, icons.Select(e => e.name));
				// The ids are expected to be 100 and 101 in either order, and info must hold the
				// file's full path.
				Assert.Equal(new[] { 100, 101 }, icons.Select(e => e.id).OrderBy(i => i));
				Assert.Equal(Path.Combine(d.folder, "something.lnk"), icons[1].info);
			}
		}

		[Fact]
		public void OpenWindowsBecomePanelsButNotBorderlessOrHiddenOnes()
		{
			// All three forms exist before the desktop is built; the borderless form and the
			// hidden one must get no panel.
			Form shown = Desktop.Show(FormBorderStyle.Sizable), borderless = Desktop.Show(FormBorderStyle.None), hidden = Desktop.Show(FormBorderStyle.Sizable, false);
			Desktop d = new Desktop();
			try
			{
				Element panel = d.Window(shown);
				Assert.NotNull(panel);
				Assert.Null(d.Window(borderless));
				Assert.Null(d.Window(hidden));
				Assert.Equal(Element.CONST_STAT_NORMAL, panel.status);
				// The constructor's pumping has drawn the panel, so its texture, named by the
				// element id, is expected to be 1024 by 1024.
				Assert.Equal(new[] { 1024, 1024 }, d.TextureSize(panel.id));
			}
			finally
			{
				d.Dispose();
				foreach (Form f in new[] { shown, borderless, hidden }) f.Dispose();
			}
		}

		[Fact]
		public void LaterWindowsAreKeptOutOfTheSceneAndClosedOnesRemoved()
		{
			using (Desktop d = new Desktop())
			{
				// From here on, every Add records its thread: a window found later must be added
				// from the thread that pumps messages, which is the test's own.
				Watched elements = new Watched(d.view.env.elements);
				d.view.env.elements = elements;
				Form later = Desktop.Show(FormBorderStyle.Sizable);
				Element panel = null;
				Assert.True(Desktop.Until(() => (panel = d.Window(later)) != null));
				Assert.All(elements.threads.Cast<Thread>(), t => Assert.Same(Thread.CurrentThread, t));
				// A window that appears after start-up is expected to be hidden and listed among
				// the visible windows, then removed from both once it closes.
				Assert.Equal(Element.CONST_STAT_HIDDEN, panel.status);
				Assert.Contains(panel, d.view.visibleWindows.Cast<Element>());
				later.Dispose();
				Assert.True(Desktop.Until(() => !d.view.env.elements.Contains(panel) && !d.view.visibleWindows.Contains(panel)));
			}
		}

		[Fact]
		public void OnlyUpperCaseBmpFilesBecomePictures()
		{
			string folder = Desktop.Folder();
			// Only the upper-case ending is expected to count, so the two files give one picture.
			foreach (string name in new[] { "a.BMP", "b.bmp" })
				using (Bitmap b = new Bitmap(40, 30)) b.Save(Path.Combine(folder, name), ImageFormat.Bmp);
			using (Desktop d = new Desktop())
			{
				d.view.getPictures(folder);
				Element[] pictures = d.view.env.elements.Cast<Element>().Where(e => e.type == Element.CONST_TYPEPIC).ToArray();
				Assert.Single(pictures);
				// The id is 300 plus the file's index in the folder listing, which counts both
				// files; if a.BMP is listed second, the id is 301.
				int index = Array.FindIndex(new DirectoryInfo(folder).GetFiles(), f => f.Name == "a.BMP");
				Assert.Equal(300 + index, pictures[0].id);
				Assert.Equal(new Size(1024, 1024), pictures[0].image.Size);
			}
		}

		/// <summary>An element list that notes the threads that add to it.</summary>
		class Watched : ArrayList
		{
			public readonly ArrayList threads = new ArrayList();
			public Watched(ICollection items) : base(items) { }
			/// <summary>
			/// Only Add is overridden, so AddRange or Insert calls are not recorded.
			/// </summary>
			public override int Add(object value) { threads.Add(Thread.CurrentThread); return base.Add(value); }
		}

		static long WorkingSet()
		{
			// Collects and waits for finalizers first, so only memory that is still held gets
			// measured.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			return Process.GetCurrentProcess().WorkingSet64;
		}

		[Fact]
		public void ResizeImageStretchesAndDisposesTheSource()
		{
			Bitmap source = new Bitmap(808, 625);
			using (Graphics g = Graphics.FromImage(source))
			{
				g.Clear(Color.Red);
				g.FillRectangle(Brushes.Blue, 404, 0, 404, 625);
			}
			Bitmap result = (Bitmap)SystemClass.ResizeImage(source, 1024, 1024);
			Assert.Equal(new Size(1024, 1024), result.Size);
			// Stretching 808 pixels to 1024 scales x by about 1.27, so x 500 comes from about 395
			// (still red) and x 530 from about 418 (blue).
			Assert.Equal(Color.Red.ToArgb(), result.GetPixel(500, 1000).ToArgb());
			Assert.Equal(Color.Blue.ToArgb(), result.GetPixel(530, 10).ToArgb());
			// A disposed Bitmap throws ArgumentException on Width, so this shows that ResizeImage
			// disposed the source.
			Assert.Throws<ArgumentException>(() => source.Width);
			long before = WorkingSet();
			// At four bytes a pixel, 30 kept results of 1024x1024 would hold about 120 MiB, far
			// above the 40 MiB bound.
			for (int i = 0; i < 30; i++) SystemClass.ResizeImage(new Bitmap(8, 8), 1024, 1024).Dispose();
			Assert.InRange(WorkingSet() - before, long.MinValue, 40L << 20);
		}

		[Fact]
		public void GetWindowRecordsTheClipSizeWithTheFrameAdded()
		{
			using (Form f = Desktop.Show(FormBorderStyle.Sizable))
			{
				SystemClass sys = new SystemClass();
				// getWindow is given the top-level X window, not the form's inner one.
				IntPtr window = Desktop.TopLevel(f);
				SizeF clip = Graphics.FromHwnd(window).VisibleClipBounds.Size;
				Assert.NotNull(sys.getWindow(window));
				Assert.Equal((int)clip.Width + 8, sys.lastX);
				Assert.Equal((int)clip.Height + 25, sys.lastY);
			}
		}
	}
}

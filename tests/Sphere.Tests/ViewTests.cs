/*
 * Drives the view through TestVis with made-up mouse and key events on a Desktop. The tests check
 * the viewport, the selection, panel states, X focus, opened files, the context menu, the view's
 * thread and the settings window. Clicks aim at an element's middle through Desktop.PointOf, and
 * private fields are read by reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using sk.allanix.sphere;
using sk.allanix.sphere.environment;
using Xunit;
using DrawingPoint = System.Drawing.Point;

namespace Sphere.Tests
{
	public class ViewTests
	{
		static Element Icon(Desktop d)
		{
			return d.view.env.elements.Cast<Element>().First(e => e.type == Element.CONST_TYPEICON);
		}

		[Fact]
		public void MiddleDragTurnsTheViewAndTheWheelMovesTheViewpoint()
		{
			using (Desktop d = new Desktop())
			{
				// Moving the form makes screen coordinates differ from view coordinates, so the
				// warp check below means something.
				d.form.Location = new DrawingPoint(100, 50);
				Desktop.Pump(200);
				d.view.Down(MouseButtons.Middle, new DrawingPoint(400, 300));
				d.view.Drag(MouseButtons.Middle, 440, 320);
				// A drag of 40 right and 20 down is expected to turn the view by -2 and -1
				// degrees: one degree per 20 pixels, with the sign inverted.
				Assert.Equal(new[] { -2f, -1f }, new[] { d.view.env.viewport.getAngle1(), d.view.env.viewport.getAngle2() });
				Assert.Equal(d.view.PointToScreen(new DrawingPoint(400, 300)), Cursor.Position);
				// Mono answers the warp with a move at the reference point: no warp again
				Cursor.Position = new DrawingPoint(5, 5);
				d.view.Drag(MouseButtons.Middle, 400, 300);
				Assert.Equal(new DrawingPoint(5, 5), Cursor.Position);
				d.view.Wheel(120);
				// One notch of 120 is expected to leave the viewpoint at depth 0.65.
				Assert.Equal(0.65f, d.view.env.viewport.getDepth(), 5);
			}
		}

		[Fact]
		public void LeftDragMovesThePanelAndTheWheelItsDepth()
		{
			using (Desktop d = new Desktop(null, "a.txt"))
			{
				Element icon = Icon(d);
				DrawingPoint p = d.PointOf(icon);
				d.view.Down(MouseButtons.Left, p);
				Assert.Same(icon, d.view.Selected);
				d.view.Drag(MouseButtons.Left, p.X + 20, p.Y + 40);
				// From 25 and 15, where alignIcons puts the first icon, a drag of 20 and 40 pixels
				// takes off 1 and 2 degrees, the same rate as the middle drag.
				Assert.Equal(new[] { 24f, 13f }, new[] { icon.getAngle1(), icon.getAngle2() });
				d.view.Wheel(120);
				// A notch moves the held icon 0.6 deeper, from 4.05 to 4.65; after the release the
				// wheel must leave it alone.
				Assert.Equal(4.65f, icon.getDepth(), 5);
				d.view.Up(MouseButtons.Left);
				d.view.Wheel(120);
				Assert.Equal(4.65f, icon.getDepth(), 5);
			}
		}

		static Element ToFront(Desktop d, Form window, out float depth)
		{
			Element panel = d.Window(window);
			depth = panel.getDepth();
			// DoubleClick carries no point, so the press before it picks the panel, just as a real
			// double click starts with a press.
			d.view.Down(MouseButtons.Left, d.PointOf(panel));
			d.view.DoubleClick();
			return panel;
		}

		[Fact]
		public void DoubleClickOnAWindowBringsItToTheFront()
		{
			using (Form window = Desktop.Show(FormBorderStyle.Sizable))
			using (Desktop d = new Desktop())
			{
				float depth;
				Element panel = ToFront(d, window, out depth);
				// The panel is expected to be hidden at the minimum depth with its old depth kept
				// in fixeddepth, and the real window must get the X focus.
				Assert.Equal(Element.CONST_STAT_HIDDEN, panel.status);
				Assert.Equal(Element.CONST_MINDEPTH, panel.getDepth());
				Assert.Equal(depth, panel.fixeddepth);
				Assert.Contains(panel, d.view.visibleWindows.Cast<Element>());
				Assert.Equal(Desktop.TopLevel(window), Desktop.Focus());
			}
		}

		[Fact]
		public void ClickOnEmptySpaceSendsTheWindowsBackToTheirDepth()
		{
			using (Form window = Desktop.Show(FormBorderStyle.Sizable))
			using (Desktop d = new Desktop())
			{
				float depth;
				Element panel = ToFront(d, window, out depth);
				d.view.Down(MouseButtons.Right, new DrawingPoint(790, 10));
				// captured again and drawn: the new picture is already uploaded
				Assert.Equal(Element.CONST_STAT_NORMAL, panel.status);
				// The panel must come back no more than 0.9 deeper than it was.
				Assert.InRange(panel.getDepth(), depth, depth + 0.9f);
				Assert.Empty(d.view.visibleWindows);
			}
		}

		[Fact]
		public void DoubleClickOnAnIconOpensItsFile()
		{
			using (Desktop d = new Desktop(null, "open.sh"))
			{
				Element icon = Icon(d);
				// The file is made executable so that opening it can run it; Until allows for the
				// file appearing later.
				System.Diagnostics.Process.Start("chmod", "+x " + icon.info).WaitForExit();
				d.view.Down(MouseButtons.Left, d.PointOf(icon));
				d.view.DoubleClick();
				Assert.True(Desktop.Until(() => File.Exists(icon.info + ".opened")));
			}
		}

		[Fact]
		public void RightClickOnAPanelShowsTheMenuWhoseExitQuits()
		{
			using (Desktop d = new Desktop(null, "a.txt"))
			{
				ContextMenu menu = (ContextMenu)typeof(Vis).GetField("context", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(d.view);
				string[] shown = null;
				menu.Popup += (s, e) =>
				{
					shown = menu.MenuItems.Cast<MenuItem>().Select(i => i.Text).ToArray();
					// The call is queued on the form's thread so it runs once the menu is up and
					// pumping, not inside Popup; it clicks Exit and closes the menu through the
					// non-public Hide.
					d.form.BeginInvoke((MethodInvoker)(() =>
					{
						menu.MenuItems[1].PerformClick();
						typeof(ContextMenu).GetMethod("Hide", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, null);
					}));
				};
				d.view.Down(MouseButtons.Right, d.PointOf(Icon(d)));
				// Down returns only after the menu closes, so by now Popup has run and Exit has
				// been clicked.
				Assert.Equal(new[] { "Add shortcut", "Exit" }, shown);
				Assert.Null(d.view.Selected);
				Assert.False(d.view.ThreadOn);
			}
		}

		[Fact]
		public void EscapeOrClosingTheMainFormStopsTheThread()
		{
			using (Desktop d = new Desktop())
			{
				d.view.Key(Keys.Escape);
				Assert.False(d.view.ThreadOn);
			}
			MainForm main = new MainForm();
			main.Show();
			Desktop.Pump(300);
			// MainForm's private view and that view's threadOn are read by reflection, since
			// TestVis covers only Desktop's view.
			Vis view = (Vis)typeof(MainForm).GetField("view", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
			main.Close();
			Assert.False((bool)typeof(Vis).GetField("threadOn", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view));
		}

		[Fact]
		public void SpaceOpensTheSettingsWindow()
		{
			using (Desktop d = new Desktop())
			{
				d.view.Key(Keys.Space);
				// Single throws unless exactly one settings form is open; the form is disposed so
				// it does not outlive the test.
				ConfigForm settings = Application.OpenForms.OfType<ConfigForm>().Single();
				Assert.True(settings.Visible);
				settings.Dispose();
			}
		}

		[Fact]
		public void SelectPicksTheNearestPanelAndNoElementOverEmptySpace()
		{
			using (Desktop d = new Desktop())
			{
				Element near = new Element(Element.CONST_TYPEPIC), far = new Element(Element.CONST_TYPEPIC);
				near.id = 500;
				far.id = 501;
				// Both pictures sit straight ahead, near 4 and far 6 deeper than their start, and
				// far is added first, so only nearness can pick near.
				near.moveZ(4);
				far.moveZ(6);
				d.view.env.elements.Add(far);
				d.view.env.elements.Add(near);
				d.view.Down(MouseButtons.Left, d.PointOf(near));
				Assert.Same(near, d.view.Selected);
				d.view.Down(MouseButtons.Left, new DrawingPoint(790, 10));
				Assert.Null(d.view.Selected);
			}
		}
	}
}

/*
 * Unit tests of the scene model that need no window or GL context: the limits on element angles
 * and depth, the order of point rotation, the render quad, and Space lookup and layout, each on
 * fresh objects.
 */
using sk.allanix.sphere.environment;
using Xunit;

namespace Sphere.Tests
{
	public class EnvironmentTests
	{
		[Fact]
		public void MoveKeepsEachAngleStrictlyInsideItsLimit()
		{
			Element e = new Element();
			// 170+10 reaches 180 and is refused, while 70+5 is taken; each angle is checked on its
			// own, and a refused step leaves that angle unchanged.
			e.move(170, 70);
			e.move(10, 5);
			Assert.Equal(170, e.getAngle1());
			Assert.Equal(75, e.getAngle2());
			e.move(-20, 5);
			Assert.Equal(150, e.getAngle1());
			Assert.Equal(75, e.getAngle2());
			// 150-329 gives -179 and 75-154 gives -79, both just inside the limits.
			e.move(-329, -154);
			Assert.Equal(-179, e.getAngle1());
			Assert.Equal(-79, e.getAngle2());
		}

		[Fact]
		public void MoveZNeverGoesUnderTheMinimumDepth()
		{
			Element e = new Element();
			// A new element's depth is 0.05, as 2.05 after adding 2 shows; a step below the
			// minimum sets the minimum rather than being refused.
			e.moveZ(2);
			Assert.Equal(2.05f, e.getDepth(), 5);
			e.moveZ(-0.5f);
			Assert.Equal(1.55f, e.getDepth(), 5);
			e.moveZ(-3);
			Assert.Equal(Element.CONST_MINDEPTH, e.getDepth());
		}

		[Fact]
		public void PointTurnsAboutXBeforeY()
		{
			Point p = new Point(0, 1, 0);
			// Turning about Y first would leave (0,1,0) on the Y axis and end it on Z; turning
			// about X first ends it at (1,0,0).
			p.move(90, 90);
			Assert.Equal(1, p.x, 5);
			Assert.Equal(0, p.y, 5);
			Assert.Equal(0, p.z, 5);
		}

		[Fact]
		public void RenderInfoIsTheTurnedQuadAtDepth()
		{
			Element e = new Element();
			RenderInfo r = e.getRenderInfo();
			// The corners lie ±0.055 across, 0.05 in front; a quarter turn keeps y and moves that
			// depth into x.
			Assert.Equal(new[] { -0.055f, 0.055f, -0.05f }, new[] { r.lu.x, r.lu.y, r.lu.z });
			Assert.Equal(new[] { 0.055f, -0.055f, -0.05f }, new[] { r.rb.x, r.rb.y, r.rb.z });
			e.move(90, 0);
			r = e.getRenderInfo();
			Assert.Equal(-0.05f, r.lu.x, 5);
			Assert.Equal(0.055f, r.lu.y, 5);
			Assert.Equal(0.055f, r.lu.z, 5);
		}

		[Fact]
		public void GetObjectFindsTheFirstElementWithTheId()
		{
			Space s = new Space();
			Element a = new Element(), b = new Element();
			a.id = b.id = 7;
			s.elements.Add(a);
			s.elements.Add(b);
			Assert.Same(a, s.getObject(7));
			Assert.Null(s.getObject(8));
		}

		[Fact]
		public void AlignIconsPutsOnlyIconsInAColumn()
		{
			Space s = new Space();
			Element icon1 = new Element(Element.CONST_TYPEICON), window = new Element(Element.CONST_TYPEWIN), icon2 = new Element(Element.CONST_TYPEICON);
			s.elements.AddRange(new[] { icon1, window, icon2 });
			s.alignIcons();
			// Icons stand at 25 degrees and depth 4.05, each 3.5 degrees lower than the one
			// before; the window between them takes no place and does not move.
			Assert.Equal(new[] { 25f, 15f, 4.05f }, new[] { icon1.getAngle1(), icon1.getAngle2(), icon1.getDepth() });
			Assert.Equal(new[] { 25f, 11.5f, 4.05f }, new[] { icon2.getAngle1(), icon2.getAngle2(), icon2.getDepth() });
			Assert.Equal(new[] { 0f, 0f, Element.CONST_MINDEPTH }, new[] { window.getAngle1(), window.getAngle2(), window.getDepth() });
		}

		[Fact]
		public void CascadeWindowsOffsetsWindowsAndPicturesOnly()
		{
			Space s = new Space();
			Element window = new Element(Element.CONST_TYPEWIN), icon = new Element(Element.CONST_TYPEICON), picture = new Element(Element.CONST_TYPEPIC);
			picture.moveZ(1);
			s.elements.AddRange(new[] { window, icon, picture });
			s.cascadeWindows();
			// The picture, pushed 1 deeper beforehand, lands at angles 1.7 and depth 4.85, after
			// the window at angles 0 and depth 3.05, while the icon stays at the minimum depth.
			Assert.Equal(new[] { 0f, 0f, 3.05f }, new[] { window.getAngle1(), window.getAngle2(), window.getDepth() });
			Assert.Equal(1.7f, picture.getAngle1(), 5);
			Assert.Equal(1.7f, picture.getAngle2(), 5);
			Assert.Equal(4.85f, picture.getDepth(), 5);
			Assert.Equal(Element.CONST_MINDEPTH, icon.getDepth());
		}
	}
}

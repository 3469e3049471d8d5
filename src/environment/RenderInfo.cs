/*
 * Holds the four rotated corner points of an element's quad, as built by Element.getRenderInfo.
 */
namespace sk.allanix.sphere.environment
{
	public class RenderInfo
	{
		public Point lu;
		public Point lb;
		public Point ru;
		public Point rb;
		public RenderInfo()
		{
		}
		public RenderInfo(Point slu,Point slb,Point sru,Point srb)
		{
			lu=slu;
			lb=slb;
			ru=sru;
			rb=srb;
		}
	}
}

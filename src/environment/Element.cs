/*
 * Models one flat item in the scene, placed around the viewer by two angles and a depth.
 * getRenderInfo and getMiddle build a centered quad or point at that depth and rotate it through
 * Point.move, while move and moveZ change the placement within limits, and the integer constants
 * tag each element's status and type.
 */
using CsGL;
using System.Drawing;
namespace sk.allanix.sphere.environment
	{
	public class Element
		{


		public const float CONST_MINDEPTH=0.05f;
		
		public const string CONST_DEFNAME="Element";
		
		public const int CONST_STAT_NORMAL=0;
		public const int CONST_STAT_UPDATED=1;
		public const int CONST_STAT_HIDDEN=2;

		public const int CONST_TYPEUNDEF=0;
		public const int CONST_TYPEVIEW=1;
		public const int CONST_TYPEWIN=2;
		public const int CONST_TYPEICON=3;
		public const int CONST_TYPEPIC=4;
		//=======================================================

		public string name;
		public string info;
		public int id;
		public int type;
		public float width;
		public float height;
		public Bitmap image;
		public int status;
		
		/// <summary>
		/// Angles in degrees; move keeps ang1 inside -180 to 180 and ang2 inside -80 to 80.
		/// </summary>
		protected float ang1;
		protected float ang2;
		protected float depth;
		public float fixeddepth;

		public Element():this(CONST_TYPEUNDEF)
			{}
		public Element(int typ)
			{
			name=CONST_DEFNAME;
			type=CONST_TYPEICON;
			status=CONST_STAT_NORMAL;
			depth=CONST_MINDEPTH;
			type=typ;
			info="";
			id=0;
			ang1=0;
	    	ang2=0;
			width=0.11f;
			height=0.11f;
			}
		private void init()
			{

			}
		public RenderInfo getRenderInfo()
			{
			// Corners of a width by height quad centered on the axis at z = -depth, before
			// rotation; lu has negative x and positive y.
			Point lu=new Point(width/-2,height/2,-depth);
			Point lb=new Point(width/-2,height/-2,-depth);
			Point ru=new Point(width/2,height/2,-depth);
			Point rb=new Point(width/2,height/-2,-depth);
			
			lu.move(ang1,ang2);
			lb.move(ang1,ang2);
			ru.move(ang1,ang2);
			rb.move(ang1,ang2);
			
			RenderInfo r=new RenderInfo(lu,lb,ru,rb);
			return r;
			}
		 
		public float getAngle1()
			{
			return ang1;
			}
		public float getAngle2()
			{
			return ang2;
			}
		 
		public float getDepth()
			{
			return depth;
			}
		 
		public Point getMiddle()
			{
			Point middle=new Point(0,0,-depth);
			middle.move(ang1,ang2);
			return middle;
			}

		public void move(float a1,float a2)
			{
			// A step that would leave the open range is dropped for that angle only; with ang2 at
			// 78, a step of 3 would reach 81, so it is ignored.
			if(ang1+a1< 180 && ang1+a1 > -180)
				{
				ang1+=a1;
				}
			if(ang2+a2< 80 && ang2+a2 > -80)
				{
				ang2+=a2;
				}
			}

		public  void moveZ(float z)
			{
			// Depth never goes to or below CONST_MINDEPTH: starting from 0.05, moveZ(-1) leaves it
			// at 0.05.
			if(depth+z>CONST_MINDEPTH)
				{
				depth+=z;
				}
		else
		    depth=CONST_MINDEPTH;
			}
   }
}

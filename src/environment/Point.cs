/*
 * A mutable 3D point whose move rotates it in place by two angles given in degrees, and whose
 * moveFreely shifts it by an offset.
 */
using System;
namespace sk.allanix.sphere.environment
	{
	public class Point
		{
		public float x;
		public float y;
		public float z;

		public Point()
			{
			x=0;
			y=0;
			z=0;
			}
	    public Point(float _x,float _y,float _z)
	        {
			x=_x;
			y=_y;
			z=_z;
			}
		
		public void move(float ang1,float ang2)
			{
			// Rotates about the x axis by ang2 and then about the y axis by ang1; for example,
			// (0,0,-1) with ang1 90 and ang2 0 becomes about (-1,0,0).
			ang1=ang1/180*(float)Math.PI;
			ang2=ang2/180*(float)Math.PI;
			
			float t=y;
			y=y*(float)Math.Cos(ang2)-z*(float)Math.Sin(ang2);
			z=t*(float)Math.Sin(ang2)+z*(float)Math.Cos(ang2);
			t=x;
			x=x*(float)Math.Cos(ang1)+z*(float)Math.Sin(ang1);
			z=z*(float)Math.Cos(ang1)-t*(float)Math.Sin(ang1);
			}

		public void moveFreely(float xx,float yy,float zz)
			{
			x+=xx;
			y+=yy;
			z+=zz;
			}
		}
	}

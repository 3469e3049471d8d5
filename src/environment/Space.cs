/*
 * Holds the scene's elements and a viewport element, with lookup by id and two layout passes that
 * push elements deeper and turn them by growing angles.
 */
using System.Collections;
namespace sk.allanix.sphere.environment
	{
	public class Space
		{
		public ArrayList elements;
		public Element viewport;
		
		public Space()
			{
			elements=new ArrayList();
			viewport=new Element();
			}

		public Element getObject(int id)
	        {
			foreach(Element e in elements)
				{
				if(e.id==id) return e;
				}
			return null;
		    }
			/// <summary>
			/// Each window or picture is pushed 0.8 deeper and turned 1.7 degrees further than the
			/// one before, starting from 3 and 0; both amounts add to its current placement.
			/// </summary>
			public void cascadeWindows()
				{
				float depth=3f;
				float pos=0f;
				foreach(Element e in elements)
					{
					if(e.type==Element.CONST_TYPEWIN || e.type== Element.CONST_TYPEPIC)
						{
						e.moveZ(depth);
						e.move(pos,pos);
						pos+=1.7f;
						depth+=0.8f;
						}
					}
				}
		/// <summary>
		/// Icons are pushed 4 deeper and turned 25 on ang1, with ang2 steps of 15, 11.5, 8 and so
		/// on; any step that leaves Element's angle ranges is dropped.
		/// </summary>
		public void alignIcons()
				{
				float depth=4f;
				float pos=15;
				foreach(Element e in elements)
					{
					if(e.type==Element.CONST_TYPEICON)
						{
						e.moveZ(depth);
						e.move(25,pos);
						pos+=-3.5f;
						}
					}
				}

		}
	}

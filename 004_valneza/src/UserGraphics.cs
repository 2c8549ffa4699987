/*
 * Keeps UserGraphic objects in the order they were added and draws each one with the same Graphics
 * and CoordinateTransformer, so later graphics paint over earlier ones.
 */
using System.Collections;
using System.Drawing;

namespace valneza
{
	/**
		* Created 27-AUG-2002
		* @version 1.0
	 */
	//this class is a container for the UserGraphic objects
	public class UserGraphics
	{
        ArrayList graphicList;

		public UserGraphics()
		{
            graphicList = new ArrayList();            
		}
        public void Clear()
        {
            graphicList.Clear();
        }
        public void Add(UserGraphic graphic)
        {
            graphicList.Add(graphic);
        }
        public int Count
        {
            get
            {
                return graphicList.Count;
            }
        }
        /// <summary>
        /// Casts the stored object back to UserGraphic; an index outside 0 to Count - 1 throws.
        /// </summary>
        public UserGraphic Items(int index)
        {
            return (UserGraphic)graphicList[index];
        }
        public void Draw(Graphics g, CoordinateTransformer ct)
        {
            for (int i = 0; i < graphicList.Count; i++)
                Items(i).Draw(g, ct);
        }
	}
	
}

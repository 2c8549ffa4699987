/*
 * Records selected features as layer and feature ID pairs, and draws eight small black squares
 * around each feature's bounding box. Draw stores the MapView it receives and uses it in both
 * helper methods. Each selection is drawn twice, once on the device graphics and once on the
 * bitmap graphics, so the marks appear on both surfaces.
 */
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace valneza
{
	public class SelectedFeatures
	{
		private System.Collections.ArrayList selectedList;

        /// <summary>
        /// Set by Draw and read by the drawing helpers, so those helpers can only run during a Draw
        /// call.
        /// </summary>
        private MapView mapView;

        private Graphic theGraphic;

        public SelectedFeatures()
		{
			selectedList = new System.Collections.ArrayList();
            theGraphic = new Graphic(4);
		}

		public void Clear()
		{
			selectedList.Clear();
		}
        
        /// <summary>
        /// Duplicates are not checked. Selecting the same feature twice adds two entries, and its
        /// marks are drawn twice.
        /// </summary>
        public void selectFeature(int layer, int feature)
		{
            SelectedFeature f = new SelectedFeature();
            f.featureID = feature;
            f.layerID = layer;
			selectedList.Add(f);
		}
		public int Count
		{
			get
			{
				return this.selectedList.Count;
			}
		}
		public SelectedFeature Items(int index)
		{
			return (SelectedFeature)selectedList[index];
		}

		public int LayerSelectedCount(int id)
		{
			int n = 0;
			for (int i = 0; i < selectedList.Count; i++)
			{
				if ((((SelectedFeature)selectedList[i]).layerID == id))
				{
					n++;
				}
			}
			return n;
		}

		/// <summary>
		/// Walks from the end so that RemoveAt does not shift entries that are still to be checked.
		/// </summary>
		public void clearLayerSelection(int id)
		{
			for (int i = selectedList.Count - 1; i >= 0; i--)
			{
				if ((((SelectedFeature)selectedList[i]).layerID == id))
				{
					selectedList.RemoveAt(i);
				}
			}

		}
		public void Draw(MapView map)
		{
            mapView = map;
			for (int i = 0; i < selectedList.Count; i++) 
			{
                drawSelected(i, mapView.Bitmaps.DeviceGraphics);
                drawSelected(i, mapView.Bitmaps.getGraphics());
			}
		}

        private void drawSelected(int i, Graphics g)
        {
            SelectedFeature f = (SelectedFeature)selectedList[i];
            // layerID is used as a position in mapView.Layers, so it must still match the layer's
            // current index when drawing.
            Feature feature = mapView.Layers.Items(f.layerID).VectorSource.getFeature(f.featureID, true);
            // Marks go at the four corners and the four edge midpoints of the box. For example, a
            // box of 0..10 by 0..4 gets marks at x 0, 5 and 10 and y 0, 2 and 4.
            this.drawSelectBlock(feature.BoundingBox.X1, feature.BoundingBox.Y1, g);
            this.drawSelectBlock((feature.BoundingBox.X1 + feature.BoundingBox.X2) / 2, feature.BoundingBox.Y1, g);
            this.drawSelectBlock(feature.BoundingBox.X1, feature.BoundingBox.Y2, g);
            this.drawSelectBlock((feature.BoundingBox.X1 + feature.BoundingBox.X2) / 2, feature.BoundingBox.Y2, g);
            this.drawSelectBlock(feature.BoundingBox.X2, feature.BoundingBox.Y2, g);
            this.drawSelectBlock(feature.BoundingBox.X2, (feature.BoundingBox.Y2 + feature.BoundingBox.Y1) / 2, g);
            this.drawSelectBlock(feature.BoundingBox.X2, feature.BoundingBox.Y1, g);
            this.drawSelectBlock(feature.BoundingBox.X1, (feature.BoundingBox.Y2 + feature.BoundingBox.Y1) / 2, g);
        }

        /// <summary>
        /// Converts the map point to device pixels and draws a black block from 3 pixels above and
        /// left of it to 3 pixels below and right of it.
        /// </summary>
        private void drawSelectBlock(double x, double y, Graphics g)
        {
            GSPoint p = new GSPoint(x, y);
            this.mapView.Layout.Transformer.CoordinateToDevice(ref p);
            Theme t = new Theme();
            t.ThemeBrush = Brushes.Black;
            theGraphic.drawRectangle(g, t, p.iX - 3, p.iY - 3, p.iX + 3, p.iY + 3);
        }
        

	}
}

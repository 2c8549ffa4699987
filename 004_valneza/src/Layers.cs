/*
 * Keeps an ordered list of Layer objects and a separate counter that Add, Remove and Clear keep
 * equal to the list length. Index access returns null when the index is out of range.
 */
using System;
using System.Collections;

namespace valneza
{
	public class Layers
	{
        private int layerCount = 0;
        private System.Collections.ArrayList layerList;
        public Layers()
		{
			layerList = new System.Collections.ArrayList();
		}

        public int Count
        {
            get
            {
                return layerCount;
            }
        }


        public void Clear()
        {
            layerList.Clear();
            layerCount = 0;
        
        }

        public void Add(Layer layer)
        {
            layerCount++;
            layerList.Add(layer);
        }

        /// <summary>
        /// Out-of-range indices are ignored, so the counter goes down only when an item is actually
        /// removed.
        /// </summary>
        public void Remove(int index)
        {
            if (index < 0 || index >= layerList.Count)
            {
                return;
            }
            layerList.RemoveAt(index);
            layerCount--;
        }

        public Layer Items(int index)
        {
            if (index < 0 || index >= this.layerList.Count)
            {
                return null;
            }
            return (Layer)layerList[index];
        }

        /// <summary>
        /// Swaps the layer with the one at index - 1. Index 0 is already first and stays where it
        /// is.
        /// </summary>
        public void ReorderUp(int index)
        {
            if (index == 0)
                return;
            Layer l1 = this.Items(index);
            Layer l2 = this.Items(index - 1);
            layerList[index] = l2;
            layerList[index - 1] = l1;
        }

        /// <summary>
        /// Swaps the layer with the one at index + 1. The last index is left in place.
        /// </summary>
        public void ReorderDown(int index)
        {
            if (index == this.Count - 1)
                return;
            Layer l1 = this.Items(index);
            Layer l2 = this.Items(index + 1);
            layerList[index] = l2;
            layerList[index + 1] = l1;
        }
       

    }
}

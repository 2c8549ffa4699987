/*
 * Wraps a list of Geometry parts for a feature, giving indexed access and a count.
 */
using System;
using System.Collections.Generic;

namespace valneza
{
    public class Geometries
    {
        private int dimCount;
        private List<Geometry> geomList;

        public Geometries(int dimcount)
        {
            dimCount = dimcount;
            geomList = new List<Geometry>();
        }

        public void Clear()
        {
            geomList.Clear();
        }

        public void Add(Geometry geom)
        {
            try
            {
                geomList.Add(geom);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// An index at or past Count gives null instead of an exception; a negative index still
        /// throws from the list.
        /// </summary>
        public Geometry Items(int index)
        {
            if (index >= geomList.Count)
                return null;

            return geomList[index];
        }
        public int Count
        {
            get
            {
                return geomList.Count;
            }
        }
    }
}

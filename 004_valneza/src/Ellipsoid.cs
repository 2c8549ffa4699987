/*
 * Converts geographic degrees to planar X and Y by scaling the angle in radians by the semi-major
 * axis. Each conversion first refreshes the eccentricity and radius fields for the given latitude.
 */
using System;

namespace valneza
{
   public class Ellipsoid
   {
      public double ellipsoidA = 6378137.0;
      public double ellipsoidB = 6356752.3142451793;
      public double inverseFlattening = 298.257223563;

      private double eSquared;
      private double v;

      public Ellipsoid()
      {

      }

      private double toRads(double a)
      {
         return(Math.PI*a/180);
      }

      private void calcEV(double latitude)
      {
         try
         {
            // First eccentricity squared, (a²−b²)/a²; with the default axes it comes to about
            // 0.00669.
            eSquared = (Math.Pow(ellipsoidA,2)-Math.Pow(ellipsoidB,2))/Math.Pow(ellipsoidA,2);
            // Prime vertical radius of curvature at this latitude; at latitude 0 the sine is 0, so
            // v equals ellipsoidA.
            v = ellipsoidA/Math.Sqrt(1-eSquared*Math.Pow(Math.Sin(toRads(latitude)),2));
         }
         catch (Exception)
         {
         }
      }

      public double longitudeToCartesianX(double longitude,double latitude)
      {
         try
         {
            calcEV(latitude);
            // Example: longitude 180 gives π × 6378137 ≈ 20037508 units.
            return(toRads(longitude)*ellipsoidA);
         }
         catch (Exception)
         {
            return -1;
         }
      }


      /// <summary>
      /// Returns the projected Y from latitude; longitude is ignored.
      /// </summary>
      public double latitudeToCartesianY(double longitude,double latitude)
      {
         try
         {
            calcEV(latitude);
            return(toRads(latitude)*ellipsoidA);
         }
         catch (Exception)
         {
            return -1;
         }
      }
   }
}

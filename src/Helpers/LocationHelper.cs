/*
 * Geographic checks on longitude and latitude in degrees: a great-circle distance in metres on a
 * sphere of the equatorial radius, a within-radius test built on it, and a ray-casting
 * point-in-polygon test on the raw degree values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace QuasaRio.Utility.Helpers
{
    public class LocationHelper
    {
        const double EARTH_RADIUS = 6378137.0;//赤道半径

        public static (bool,double) IsCircle(double ulng, double ulat, double lng, double lat, double radius)
        {
            // GetDistance takes latitude first, so the arguments are reordered here; the radius is
            // in metres, and a point exactly on the boundary counts as inside.
            var Distance = LocationHelper.GetDistance(ulat, ulng, lat, lng);
            if (Distance <= radius)
            {
                return (true, Distance);
            }

            return (false, Distance);
        }

        public static bool IsPtInPoly(double ulng, double ulat, JArray poly)
        {
            if (poly == null)
            {
                return false;
            }
            double lat = ulat, lon = ulng;
            var nVertexNum = poly.Count;
            int nCross = 0;
            // j trails i, so each vertex is paired with the one before it and the first with the
            // last, which closes the polygon.
            for (int i = 0, j = nVertexNum - 1; i < nVertexNum; j = i, i++)
            {
                double sx = poly[i].Value<double>("lng"), sy = poly[i].Value<double>("lat");
                double tx = poly[j].Value<double>("lng"), ty = poly[j].Value<double>("lat");

                if ((sx == lon && sy == lat) || (tx == lon && ty == lat))
                {
                    return true;
                }
                // An edge counts only when it crosses the point's latitude, which skips horizontal
                // edges so ty - sy is never zero below.
                if ((sy < lat && ty >= lat) || (sy >= lat && ty < lat))
                {
                    double x = sx + (lat - sy) * (tx - sx) / (ty - sy);
                    if (x == lon)//在多边形边上
                        return true;
                    if (x > lon)
                        nCross++;
                }
            }

            // An odd number of crossings east of the point means inside; an empty array gives no
            // crossings, so false.
            return (nCross % 2 != 0) ? true : false;
        }

        public static double GetDistance(double lat1, double lng1, double lat2, double lng2)
        {
            double radLat1 = Rad(lat1);
            double radLng1 = Rad(lng1);
            double radLat2 = Rad(lat2);
            double radLng2 = Rad(lng2);
            double a = radLat1 - radLat2;
            double b = radLng1 - radLng2;
            // Haversine formula; one degree of latitude comes to about 111319 metres.
            double result = 2 * Math.Asin(Math.Sqrt(Math.Pow(Math.Sin(a / 2), 2) + Math.Cos(radLat1) * Math.Cos(radLat2) * Math.Pow(Math.Sin(b / 2), 2))) * EARTH_RADIUS;
            return result;
        }

        private static double Rad(double d)
        {
            return d * Math.PI / 180.0;
        }
    }
}

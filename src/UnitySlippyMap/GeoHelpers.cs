// Replacement of the UnitySlippyMap library's GeoHelpers: earth sizes and distances.
using System;

namespace UnitySlippyMap
{
	public static class GeoHelpers
	{
		/// <summary>Sphere of EPSG:900913, in metres.</summary>
		public const double EarthRadius = 6378137;
		public const double EarthCircumference = 2 * Math.PI * EarthRadius;
		public const double HalfEarthCircumference = Math.PI * EarthRadius;
		public const double EarthMeanRadius = 6371008.8;

		/// <summary>Great-circle (haversine) distance in metres between two WGS84 points in degrees.</summary>
		public static double ComputeDistance(double lat1, double lon1, double lat2, double lon2)
		{
			double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLon = (lon2 - lon1) * r;
			double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin(dLon / 2), 2);
			return 2 * EarthMeanRadius * Math.Asin(Math.Min(1, Math.Sqrt(a)));
		}
	}
}

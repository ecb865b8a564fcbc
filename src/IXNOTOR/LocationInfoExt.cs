/*
 * Holds a latitude and longitude pair as two single-precision floats.
 */
using UnityEngine;
using System.Xml.Serialization;


namespace IXNOTOR
{
	public struct LocationInfoExt
	{
		public float latitude;
		public float longitude;
	}

}

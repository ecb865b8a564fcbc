/*
 * Pairs a map Marker with the dfLabel that shows its rank.
 */
using UnityEngine;

using UnitySlippyMap;

namespace IXNOTOR
{
	public struct MarkerInfo
	{
		public Marker marker;
		public dfLabel rankLabel;
	}
}

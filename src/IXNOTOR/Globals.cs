/*
 * Holds one shared waiting panel that any code can get or set.
 */
using UnityEngine;
using System.Xml.Serialization;


namespace IXNOTOR
{
	public static class Globals
	{
		public static CWaitingPanel waiting { get; set; }
	}
}

/*
 * Carries the same application fields and defaults as CDataApplication, but on a CDataMono base.
 * Strings start empty except doi and wlDoi, which start null; pad, geosound list and left menu
 * start on, and stop sound and channel panel start off.
 */
using UnityEngine;

namespace IXNOTOR {
	public class CDataMonoApplication : CDataMono
	{
		public string doi;
		public string wlDoi;
		
		public string title = string.Empty;
		public string subtitle = string.Empty;
		public string location = string.Empty;
		public string author = string.Empty;
		public string description = string.Empty;
		public string codecategory = string.Empty;
		public string category = string.Empty;
		public uint categoryId;
		public string icon = string.Empty;
		public string iconbackground = string.Empty;
		public string iconmenu = string.Empty;
		public bool displaypad = true;
		public bool displaygeosoundlist = true;
		public bool stopsound;
		public bool autoopenchannelpanel;
		public bool autoopenleftmenu = true;
		
		
		
	}
}

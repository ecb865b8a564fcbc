/*
 * Holds one application's metadata as filled by CApplication.PopulateApplication. The initializers
 * match that parser's fallbacks: pad, geosound list and left menu on, and stop sound and channel
 * panel off. Text fields start empty, while doi and wlDoi start null.
 */
using UnityEngine;

namespace IXNOTOR {
	public class CDataApplication : CData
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

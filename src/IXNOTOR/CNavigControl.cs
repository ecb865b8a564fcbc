/*
 * Holds list paging data: four counters filled from a JSON result, and request parameters
 * defaulting to page 1, descending.
 */
namespace IXNOTOR
{
	public class CNavigControl
	{
		public CNavigControl() {
			
		}
		// for json result
		public int itemperpage;
		public int currentpage;
		
		public int nbitem;
		public int nbpage;
		
		// for send navig
		public int page = 1 ;
		public string orderby = string.Empty;
		public string direction = "DESC";
		
		public string searchfor = string.Empty;
		public string channeldoi = string.Empty;
		
			
	}
}

// Replacement of the UnitySlippyMap library's MBTilesLayer: an offline layer named by its MBTiles file.
namespace UnitySlippyMap
{
	/// <summary>Offline tile layer read from an MBTiles file.</summary>
	public class MBTilesLayer : Layer
	{
		public string Filepath { get; set; }
	}
}

namespace IXNOTOR
{
	/// <summary>
	/// Screen set-up at start; nothing is needed beyond the engine's Screen.
	/// </summary>
	public static class CScreens
	{
		public static void Init()
		{
		}
	}
}

namespace IXNOTOR
{
	/// <summary>
	/// Fake touch kept by InputHelper; the field is never set.
	/// </summary>
	public class TouchCreator
	{
	}
}

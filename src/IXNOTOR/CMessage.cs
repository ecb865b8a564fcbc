/*
 * Forwards a MessageID to the CTextResources instance for its text.
 */
namespace IXNOTOR
{
	public static class CMessage
	{
		public static string getMessage(MessageID message)
		{
			return CTextResources.Instance.getMessage (message);
		}
	}
}

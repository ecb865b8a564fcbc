// Replacement of the UnityThreading library's ActionThread: only its type is used (CGeoSound keeps a field of it).
namespace UnityThreading
{
	public class ActionThread
	{
	}
}

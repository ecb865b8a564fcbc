using System;
using System.Threading;

namespace UnityThreading
{
	/// <summary>
	/// Runs an action on its own background thread.
	/// </summary>
	public class ActionThread
	{
		private Thread thread;

		public ActionThread(Action action)
		{
			thread = new Thread(() => action()) { IsBackground = true };
			thread.Start();
		}
	}
}

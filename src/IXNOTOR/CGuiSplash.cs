/*
 * Splash dialog that needs no setup, so Init is empty.
 */
using UnityEngine;
using EVENTS;

namespace IXNOTOR
{
	public class CGuiSplash : CGuiDialog
	{
		#region implemented abstract members of CGuiPanel		
		public override void Init ()
		{}
		#endregion
	}
}

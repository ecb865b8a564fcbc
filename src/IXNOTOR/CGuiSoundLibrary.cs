/*
 * Shows a paged list of the user's sounds in a dialog and hands a picked sound to a delegate
 * supplied by the caller. Opening the panel resets paging to page 1 with 20 items and asks
 * CSoundLibrary for that page. The reply arrives in bindSoundLibrary, which stores the page
 * counts, refreshes the navigation controls and builds one row per sound from the prefab. Next and
 * previous page events clear the rows and request the new page the same way. Clicking a row reads
 * the data component added to it during binding and passes it to the delegate stored at open time.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace IXNOTOR
{
	public class CGuiSoundLibrary : CGuiDialog
	{
		/// <summary>
		/// Assigned in Init, so Instance returns null until Init has run.
		/// </summary>
		static CGuiSoundLibrary _instance;

		dfPanel panel;
		public dfControl SoundListElementPrefab;
		dfScrollPanel soundScrollPanel;

		CSoundLibrary soundLibrary;

		SoundSelectDelegate soundSelectDelegate;

		// ----- PAGINATION CONTROLS 
		public void NextPage()
		{
			// Advances only while page is below nbpage, the page count taken from the last reply;
			// on the last page the next button is disabled instead. Example: with nbpage 3, page
			// goes 1, 2, 3, and a fourth call disables the button.
			if( navigControl.page < navigControl.nbpage )
			{
				navigControl.page++;

				// Rows are cleared before the request so the old page's rows are not left beside
				// the new ones when the reply binds.
				clearScrollPanel( soundScrollPanel );
				soundLibrary.listUserSounds( bindSoundLibrary, navigControl );
			}
			else
			{
				nextPage.enabled = false;
			}
		}
		public void PreviousPage()
		{
			// Decrements only while above the first page; otherwise the button is disabled.
			if( navigControl.page > 1 )
			{
				// The same clear-then-request order as NextPage, so rows come only from the reply
				// for the new page.
				navigControl.page--;

				clearScrollPanel( soundScrollPanel );
				soundLibrary.listUserSounds( bindSoundLibrary, navigControl );
			}
			else
			{
				previousPage.enabled = false;
			}
		}
		// ----- ------------------ ----- //

		void InitLocalization()
		{
			// Registers the close button and the title label under this panel's name so localized
			// text can be applied, with French set as the current language.
			currentLanguage[ goPanel.name ] = Language.fr;
			
			ListDfButtons[ goPanel.name ] = new Dictionary<string, LabelID>();
			ListDfButtons[ goPanel.name ][ "CloseButton" ] 				= LabelID.CLOSE;
			
			ListDfLabels[ goPanel.name ] = new Dictionary<string, LabelID>();
			ListDfLabels[ goPanel.name ][ "Title" ] 					= LabelID.LIBRARYPANELTITLE;
		}

		public override void Init()
		{
			InitLocalization();

			_instance = this;

			panel 				= goPanel.GetComponent<dfPanel>();
			soundLibrary 		= CSoundLibrary.Instance;

			soundScrollPanel 	= panel.Find<dfScrollPanel>("SoundScrollPanel");

			// Navigation controls
			navigPanel 			= panel.Find<dfPanel>("Navig");
			nextPage			= navigPanel.Find<dfSprite>("NextPage");
			previousPage		= navigPanel.Find<dfSprite>("PreviousPage");

			navigControl 		= new CNavigControl();
		}

		public static CGuiSoundLibrary Instance
		{
			get{ return _instance; }
			private set{}
		}

		// ------------------------ GUI EVENT ------------------------ //
		public override void DispatchEvent( EVENTS.GameEvent e )
		{
			// Only events whose target is this class's type name are handled; all others are
			// ignored.
			if (e.target == this.GetType().Name)
			{
				switch( e.gameEvent )
				{
				case EVENTS.GameEventType.Open:
					OpenSoundLibraryPanel();
					break;
				case EVENTS.GameEventType.Close:
					CloseSoundLibraryPanel();
					break;
				case EVENTS.GameEventType.SelectSound:
					SelectSound( e.control );
					break;
				case EVENTS.GameEventType.NextPage:
					NextPage();
					break;
				case EVENTS.GameEventType.PreviousPage:
					PreviousPage();
					break;
				}
			}
		}

		// ----- ------------------ ----- //
		void bindSounds( ref List<CDataSoundLibrary> sounds, ref dfScrollPanel scrollPanel, dfControl prefab, bool editmode, bool ownermode )
		{
			if( scrollPanel != null )
			{
				// ZOrder counts up from 0, so rows keep the order of the list the server sent.
				int zorder = 0;

				foreach( CDataSoundLibrary sound in sounds )
				{
					dfPanel oGameObject = Instantiate( prefab ) as dfPanel;

					// This component is what SelectSound later finds on the row's parent to
					// recover the sound.
					oGameObject.gameObject.AddComponent<CDataMonoSoundLibrary>().Init<CDataSoundLibrary, CDataMonoSoundLibrary>( sound );
					scrollPanel.AddControl( oGameObject );
					oGameObject.ZOrder = zorder++;
					// Each row fills the scroll panel's width less its horizontal scroll padding.
					oGameObject.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;

					dfLabel oLabelSoundFileName = oGameObject.Find<dfLabel>( "SoundLabel" );
					oLabelSoundFileName.Text = sound.soundFileName;

					dfLabel oLabelDuration = oGameObject.Find<dfLabel>( "SoundDuration" );
					oLabelDuration.Text = sound.duration + " s";
				}
				scrollPanel.Reset();
			}
		}
		// ----- ------------------ ----- //

		// The Callback on Result 
		void bindSoundLibrary( List<CDataSoundLibrary> sounds, CNavigControlInfo controlInfo )
		{
			// The error is looked up under the action name that CSoundLibrary uses when it records
			// a failed reply; on failure the error panel opens and no rows are bound.
			if( !CError.Instance.IsError( "listUserSounds" ) )
			{
				navigControl.nbitem = controlInfo.nbitem;
				navigControl.nbpage = NbPage = controlInfo.nbpage;
				navigControl.currentpage = CurrentPage = controlInfo.currentpage;
				
				UpdateNavigControl();

				bindSounds( ref sounds, ref soundScrollPanel, SoundListElementPrefab, true, true );
			}
			else
			{		
				guiError.OpenErrorPanel("listUserSounds");		
			}
		}
		// ----- ------------------ ----- //

		public void OpenSoundLibraryPanel()
		{
			// With a null delegate, selecting a sound has no effect.
			OpenSoundLibraryPanel( null );
		}

		public void OpenSoundLibraryPanel( SoundSelectDelegate selectDelegate )
		{
			soundSelectDelegate = selectDelegate;

			clearScrollPanel( soundScrollPanel );

			// Every open starts at page 1 with 20 items and no ordering, whatever page was shown
			// before.
			navigControl.itemperpage 	= 20;
			navigControl.page 			= 1;
			navigControl.orderby 		= string.Empty;

			// The navigation panel stays disabled until a reply's page counts are applied.
			navigPanel.enabled = false;

			soundLibrary.listUserSounds( bindSoundLibrary, navigControl );
			OpenPanel();
		}

		void SelectSound( dfControl control )
		{			
			// The clicked control is a child of a bound row, so the data component is read from
			// its parent.
			CDataMonoSoundLibrary	dataMonoSound	= control.Parent.GetComponent<CDataMonoSoundLibrary>();
			if( dataMonoSound != null && soundSelectDelegate != null )
			{
				soundSelectDelegate( dataMonoSound );
			}
		}
		// ----- ------------------ ----- //

		public void CloseSoundLibraryPanel()
		{
			ClosePanel( null );
		}
	}
}

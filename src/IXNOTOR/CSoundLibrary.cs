/*
 * Fetches the user's sound list from the web service and turns the JSON reply into
 * CDataSoundLibrary objects plus paging info. The caller's callback is stored under the request's
 * action name, and the request is sent through WebController. When the reply's delegate runs, it
 * parses the response, records any error in CError, calls the stored callback once and then
 * removes it. Only one pending callback per action name is kept, so a second request with the same
 * action before the first reply arrives replaces the first callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

using MiniJSON;

namespace IXNOTOR
{
	/// <summary>
	/// Created lazily through Instance; the private constructor keeps other code from making a
	/// second one.
	/// </summary>
	public class CSoundLibrary
	{	
		// SINGLETON	
		static volatile CSoundLibrary _instance;
		private CSoundLibrary(){}

		private static object _lock = new object();

		WebController webController;

		// ------------- CALLBACKS ------------- //
		Dictionary<string,SoundLibraryResultDelegate>		callBacksResult;
		Dictionary<string,SoundLibraryActionDelegate>		callBacksAction;

		public static CSoundLibrary Instance
		{
			get
			{
				if( _instance == null )
				{
					// Double-checked lock: the second null test inside the lock stops two threads
					// that both saw null from each creating an instance.
					lock( _lock )
					{
						if( _instance == null )
						{
							// la première fois, on crée l'unique objet Singleton 
							_instance = new CSoundLibrary();
							// Init runs before Instance returns, so the callback dictionaries
							// exist before any request registers in them.
							_instance.Init();
						}
					}
				}
				return _instance;
			}
		}

		public CNavigControl navigControl;

		void Init()
		{
			webController			= WebController.Instance;
			callBacksResult 		= new Dictionary<string, SoundLibraryResultDelegate>();
			callBacksAction 		= new Dictionary<string, SoundLibraryActionDelegate>();
			navigControl 			= new CNavigControl();
		}
		// ----- ------------------------------------ ----- //

		// ---------------- DELEGATE ---------------- //
		public void genericActionDelegate( WebRequest webRequest, string returnedString )
		{		
			var jsonResponse = Json.Deserialize(returnedString) as Dictionary<string, object>;

			if( CWebInterface.checkJsonErrorStatus(ref jsonResponse) )
			{
					
			}else{
				CError.Instance.PushJSonError(  returnedString, webRequest.actionName );
			}

			// The callback runs even when the reply has an error status, and it receives the
			// parsed dictionary, which is null when the text does not deserialize to a JSON
			// object.
			if( callBacksAction.ContainsKey( webRequest.actionName ) )
			{
				callBacksAction[ webRequest.actionName ]( jsonResponse );
				callBacksAction.Remove( webRequest.actionName );
			}
		}

		// Mp3 version is not compressed in lossless format as the wav is
		public void updateSoundFile( ref CDataSoundLibrary sound, Dictionary<string, object> j )
		{
			// Escaped slashes in the JSON text become plain slashes, then the extension is
			// replaced, e.g. "dir\/clip.wav" gives "dir/clip.mp3".
			sound.soundFile 				= j["sound_soundfile"].ToString().Replace("\\/","/");
			sound.soundFile					= Path.ChangeExtension( sound.soundFile, "mp3" );
		}

		/// <summary>
		/// Fills in the instance passed by reference and returns that same instance.
		/// </summary>
		public CDataSoundLibrary PopulateSound( ref CDataSoundLibrary sound, Dictionary<string, object> j )
		{
			sound.doi 						= (string)j["sound_doi"];

			// extension change to MP3
			updateSoundFile( ref sound, j );

			sound.soundFileName				= (string)j["sound_soundfilename"];

			sound.soundfilesource			= j["sound_soundfilesource"].ToString().Replace("\\/","/");

			// True only when the field is the string "1"; any other value gives false.
			sound.externalsound				= (string)j["sound_externalsound"] == "1";
			sound.duration					= Convert.ToDouble( j["sound_duration"] );

			return sound;
		}

		public void listUserSounds( SoundLibraryResultDelegate callBack, CNavigControl navigControl )
		{		
			// register callback
			callBacksResult["listUserSounds"] = callBack;

			WebRequest request = new WebRequest("listUserSounds", this );
			
			request.addParameter("control[itemperpage]", 	navigControl.itemperpage );
			request.addParameter("control[page]", 			navigControl.page );
			request.addParameter("control[orderby]", 		navigControl.orderby );
			
			request.delegateFunction		= listUserSoundsDelegate;
			
			webController.soundlibraryRequest(request);
		}

		public void listUserSoundsDelegate( WebRequest webRequest, string returnedString )
		{
			List<CDataSoundLibrary> sounds 		= new List<CDataSoundLibrary>();
			CNavigControlInfo controlInfo 		= new CNavigControlInfo();

			var jsonResponse = Json.Deserialize(returnedString) as Dictionary<string, object>;
			
			if( CWebInterface.checkJsonErrorStatus(ref jsonResponse) )
			{
				// populate the list of sounds
				int maxItem = Mathf.FloorToInt( (long)jsonResponse["nbItem"] );
				// nbItem sets how many entries of the "sounds" array are read by index.
				for( int i = 0; i < maxItem; i++ )
				{
					CDataSoundLibrary sound = new CDataSoundLibrary();
					sounds.Add( PopulateSound( ref sound, (Dictionary<string, object>)((List<object>)jsonResponse["sounds"])[i] ) ); 
				}
				
				// populates the navig controls infos
				if( jsonResponse.ContainsKey("info") )
				{
					Dictionary<string, object> info = (Dictionary<string, object>)jsonResponse["info"];
					
					// Missing info keys default to page 1 with zero items and zero pages.
					controlInfo.currentpage			= info.ContainsKey("currentpage") 	?	Convert.ToInt32(info["currentpage"]) 	: 1;
					controlInfo.nbitem				= info.ContainsKey("nbitem") 		?	Convert.ToInt32(info["nbitem"]) 		: 0;
					controlInfo.nbpage				= info.ContainsKey("nbpage") 		?	Convert.ToInt32(info["nbpage"]) 		: 0;				
				}			  			
			}else{
				// On an error status, the callback still receives an empty list and default paging
				// info; the GUI tells the two cases apart by asking CError.
				CError.Instance.PushJSonError(  returnedString, webRequest.actionName );
			}
			
			if( callBacksResult.ContainsKey( webRequest.actionName ) )
			{
				callBacksResult[ webRequest.actionName ]( sounds, controlInfo );
				callBacksResult.Remove( webRequest.actionName );
			}
		}
	}
}

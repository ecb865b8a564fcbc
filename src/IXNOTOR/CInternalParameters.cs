using UnityEngine;
using System;
using VRAudioKit;

namespace IXNOTOR {
	[Serializable]
	public class CInternalParameters : ScriptableObject {

		// Language
		public Language currentLanguage;

		// Audiokit licence
		public HoaAudioLicense hoaAudioLicence;

		// Audiokit Hrtf models
		public HoaAudioHrtf[] hrtfModel;

		// Application
		public bool ApplicationIcons = true;
		/// <summary>
		/// Version number for application data; the default is 3.
		/// </summary>
		public int ApplicationDataVersion = 3;

		//CGU
		public string cguVersion = "1.0";

		//Max cache size in bytes
		public long maxCacheSize = 500000000L;
	}
}

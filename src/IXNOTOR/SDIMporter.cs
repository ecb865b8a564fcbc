/*
 * Imports sound sources from a saved JSON preset file and creates a geolocated sound through the
 * network service for each usable one. Import reads the file and starts the first source. Update
 * then moves to the next source each time the previous upload callback clears the _waiting flag,
 * so only one source is in flight at a time. Each source's values live in fields between
 * ParseSource, CreateSource and the two callbacks. When the iteration ends, an error occurs or the
 * panel is disabled, Update destroys the panel and this object.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

namespace IXNOTOR
{
	public class SDImporter : MonoBehaviour
	{
		/// <summary>
		/// Parsed JSON tree; null until Import runs, and every lookup in ParseSource reads from it.
		/// </summary>
		private JSONObject _rootObj;
		
		/// <summary>
		/// Iteration cursor: preset slot, the current page of each kind (0 means that kind is not
		/// active), and the 1-based source on that page.
		/// </summary>
		private int _presetIndex;
		private int _monoSpatPageIndex;
		private int _stereoTrigPageIndex;
		private int _sourceIndex;

		private float _bottomLeftLat;
		private float _bottomLeftLong;
		private float _topRightLat;
		private float _topRightLong;
		
		/// <summary>
		/// Normalized position and size of the current source, read in ParseSource and passed to
		/// CreateSource.
		/// </summary>
		private float _x;
		private float _y;
		private float _size;

		private string _filePath = string.Empty;
		private string _audioFileName = string.Empty;
		/// <summary>
		/// Resolved audio path; CreateGeoSoundDelegate reads it later to upload the file, so it
		/// must stay unchanged until that callback runs.
		/// </summary>
		private string _audioFilePath = string.Empty;
		
		/// <summary>
		/// True while a create or upload request is pending; Update starts the next source only
		/// when it is false.
		/// </summary>
		private bool _waiting;
		private bool _done;

		private GameObject importerPanel;
		/// <summary>
		/// The source currently being created; CreateSource sets it and both callbacks fill it in.
		/// </summary>
		private CDataGeoSound tempGeoSound;

		/// <summary>
		/// Loads the importer panel prefab and finds its clone by name; Update needs this clone, so
		/// Start must run before Update.
		/// </summary>
		private void Start()
		{
			GameObject.Find ("UI Root").GetComponent<dfGUIManager>().AddPrefab( (GameObject)Resources.Load("Menus/ImporterPanel"));
			importerPanel = GameObject.Find ("ImporterPanel(Clone)");
		}

		// Update is called once per frame
		void Update()
		{
			// Stays idle until Import has set a path.
			if (_filePath == string.Empty)
				return;
			
			// A disabled panel is treated as a cancel.
			if (importerPanel.GetComponent<dfPanel>().IsEnabled == false)
			{
				//Cancel
				_done = true;
			}
			
			if (!_waiting)
			{
				ParseNextSource();
			}
			
			if (_done == true)
			{
				SetStatusMessage("Done.");
				UnityEngine.Object.Destroy(importerPanel);
				UnityEngine.Object.Destroy(this.gameObject);
			}
		}

		/// <summary>
		/// Accepts only ".json" paths and ignores any other path. It reads the whole file, parses
		/// it and starts the first source directly, without waiting for Update.
		/// </summary>
		public void Import(string filePath)
		{
			if (Path.GetExtension(filePath) != ".json")
				return;
			
			_filePath = filePath;
			
			Debug.Log ("Parsing SD file: " + filePath);
			
			StreamReader sr = new StreamReader(filePath);
			string s = sr.ReadToEnd ();
			sr.Close ();
			
			_rootObj = new JSONObject (s, -2, false, false);
			
			_presetIndex = 0;
			_monoSpatPageIndex = 0;
			_sourceIndex = 0;
			
			ParseNextSource ();
		}
		
		/// <summary>
		/// Advances the cursor in a fixed order: preset 1, mono pages 1 to 4, then stereo pages 1
		/// to 4, with sources 1 to 8 on each page, for 64 sources in all. It sets _waiting before
		/// any request can start. A skipped source calls back into this method, so skips recurse.
		/// </summary>
		private void ParseNextSource()
		{
			Debug.Log ("ParseNextSource");
			_waiting = true;
			
			// All-zero indices mean a fresh start, so the cursor goes to preset 1, mono page 1,
			// source 1.
			if (_presetIndex == 0 && _monoSpatPageIndex == 0 && _stereoTrigPageIndex == 0 && _sourceIndex == 0)
			{
				_presetIndex = 1;
				_monoSpatPageIndex = 1;
				_stereoTrigPageIndex = 0;
				_sourceIndex = 1;
			
			}
			else
			{
				_sourceIndex++;
				// Mono Spat Page
				if (_sourceIndex > 8 && _monoSpatPageIndex != 0 && _stereoTrigPageIndex == 0)
				{
					_sourceIndex = 1;
					_monoSpatPageIndex++;
					if (_monoSpatPageIndex > 4)
					{
						_monoSpatPageIndex = 0;
						_stereoTrigPageIndex = 1;
					}
				}
				// Stereo Trig Page
				else if (_sourceIndex > 8 && _monoSpatPageIndex == 0 && _stereoTrigPageIndex != 0)
				{
					_sourceIndex = 1;
					_stereoTrigPageIndex++;
					if (_stereoTrigPageIndex > 4)
					{
						_done = true;
					}
				}
			}

			// Once _done is set, nothing more is parsed. When an upload error leaves _waiting
			// false, Update calls this method once more, and this check stops that call.
			if (_done == false)
				ParseSource(_presetIndex, _monoSpatPageIndex, _stereoTrigPageIndex, _sourceIndex);
		}
		
		/// <summary>
		/// Builds keys such as "sources_view::mono_spat_page_2::mono_spat_source_5::x". It reads x,
		/// y, size and the file name in that order. If the slot, any bound or any field is missing,
		/// or the file is unusable, it skips to the next source. Otherwise CreateSource sends a
		/// request and the chain continues in the callbacks.
		/// </summary>
		private void ParseSource(int presetIndex, int monoSpatPageIndex, int stereoTrigPageIndex, int sourceIndex)
		{
			Debug.Log ("Parse Source " + presetIndex + " - " + monoSpatPageIndex + " - " + stereoTrigPageIndex + " - " + sourceIndex);
			
			string storageKey = string.Empty;

			bool nextFile = false;
			
			string pageUrl = string.Empty;
			string defSourceKey = string.Empty;
			int pageIndex = 0;
			
			if (monoSpatPageIndex != 0 && stereoTrigPageIndex == 0)
			{
				pageUrl = "sources_view::mono_spat_page_";
				defSourceKey = "::mono_spat_source_";
				pageIndex = monoSpatPageIndex;
			}
			else if (monoSpatPageIndex == 0 && stereoTrigPageIndex != 0)
			{
				pageUrl = "sources_view::stereo_trig_page_";
				defSourceKey = "::stereo_trig_source_";
				pageIndex = stereoTrigPageIndex;
			}
			else
			{
				nextFile = true;
			}

			// The four map bounds are read again for every source, from the preset's slot data.
			if (_rootObj ["pattrstorage"] ["slots"] [presetIndex.ToString ()]) 
			{
				JSONObject latbgObj = _rootObj ["pattrstorage"] ["slots"] [presetIndex.ToString ()] ["data"] ["sd.ge.gps_manager::LAT_BG"];
				JSONObject lngbgObj = _rootObj ["pattrstorage"] ["slots"] [presetIndex.ToString ()] ["data"] ["sd.ge.gps_manager::LNG_BG"];
				JSONObject lathdObj = _rootObj ["pattrstorage"] ["slots"] [presetIndex.ToString ()] ["data"] ["sd.ge.gps_manager::LAT_HD"];
				JSONObject lnghdObj = _rootObj ["pattrstorage"] ["slots"] [presetIndex.ToString ()] ["data"] ["sd.ge.gps_manager::LNG_HD"];

				Debug.Log ("COORD bot l " + latbgObj + ", " + lngbgObj + " - top r " + lathdObj + ", " + lnghdObj);

				if (latbgObj && lngbgObj && lathdObj && lnghdObj) 
				{
					_bottomLeftLat = GetFloatForObject (latbgObj);
					_bottomLeftLong = GetFloatForObject (lngbgObj);
					_topRightLat = GetFloatForObject (lathdObj);
					_topRightLong = GetFloatForObject (lnghdObj);

					storageKey = pageUrl + pageIndex + defSourceKey + sourceIndex + "::x";
					Debug.Log ("**** KEY ***** " + storageKey );

					JSONObject xObj = _rootObj["pattrstorage"]["slots"][presetIndex.ToString()]["data"][storageKey];
					if (xObj)
					{
						_x = GetFloatForObject(xObj);
						
						Debug.Log ("  >> " + storageKey + " [OK] = " + _x);
						
						storageKey = pageUrl + pageIndex + defSourceKey + sourceIndex + "::y";
						JSONObject yObj = _rootObj["pattrstorage"]["slots"][presetIndex.ToString()]["data"][storageKey];
						if (yObj)
						{
							_y = GetFloatForObject(yObj);
							
							Debug.Log ("  >> " + storageKey + " [OK] = " + _y);
							
							storageKey = pageUrl + pageIndex + defSourceKey + sourceIndex + "::size";
							JSONObject sizeObj = _rootObj["pattrstorage"]["slots"][presetIndex.ToString()]["data"][storageKey];
							if (sizeObj)
							{
								_size = GetFloatForObject(sizeObj);
								
								Debug.Log ("  >> " + storageKey + " [OK] = " + _size);
								
								storageKey = pageUrl + pageIndex + defSourceKey + sourceIndex + "::mono_file_name";
								JSONObject fileObj = _rootObj["pattrstorage"]["slots"][presetIndex.ToString()]["data"][storageKey];
								if (fileObj)
								{
									_audioFileName = GetStringForObject(fileObj);
									
									Debug.Log ("  >> " + storageKey + " [OK] = " + _audioFileName);

									//check the file is ok
									string fileExt = Path.GetExtension(_audioFileName);

									// Audio files are looked up in a "_samples" folder beside the
									// JSON file's folder.
									_audioFilePath = Path.GetDirectoryName(_filePath) + "/../_samples/" + _audioFileName;
									
									if ((fileExt == ".wav" || fileExt == ".aif" || fileExt == ".aiff" || fileExt == ".mp3"))
									{
										// A size of zero would give a zero radius, so the source
										// is skipped.
										if (_size != 0)
										{
											Debug.Log ("  >> CREATE SOURCE <<");
											// An .mp3 with the same base name is preferred when
											// present. Example: "a.wav" is uploaded as "a.mp3" if
											// that file exists.
											string mp3AudioFilePath = Path.GetDirectoryName(_audioFilePath) + "/" + Path.GetFileNameWithoutExtension(_audioFilePath) + ".mp3";
											Debug.Log (" mp3 file : " + mp3AudioFilePath);
											if (File.Exists(mp3AudioFilePath))
											{
												Debug.Log ("Uploading " + mp3AudioFilePath);
												_audioFilePath = mp3AudioFilePath;
												CreateSource(_audioFilePath, _x, _y, _size, _bottomLeftLat, _bottomLeftLong, _topRightLat, _topRightLong);
											}
											else if (File.Exists(_audioFilePath))
											{
												Debug.Log ("Uploading " + _audioFilePath);
												CreateSource(_audioFilePath, _x, _y, _size, _bottomLeftLat, _bottomLeftLong, _topRightLat, _topRightLong);
											}
											else
											{
												nextFile = true;
											}
										}
										else
										{
											nextFile = true;
										}
									}
									else
									{
										nextFile = true;
									}

								}
								else
								{
									nextFile = true;
								}
							}
							else
							{
								nextFile = true;
							}
						}
						else
						{
							nextFile = true;
						}
					}
					else
					{
						nextFile = true;
					}
				}
				else
				{
					nextFile = true;
				}
			}
			else
			{
				nextFile = true;
			}
			
			if (nextFile == true)
			{
				ParseNextSource();
			}
		}
		
		/// <summary>
		/// Returns the number itself, or the first number inside an array; any other type gives 0.
		/// Example: [0.5] gives 0.5.
		/// </summary>
		private float GetFloatForObject(JSONObject obj)
		{
			if (obj.type == JSONObject.Type.ARRAY)
			{
				foreach(JSONObject uppernode in obj.list)
				{
					if (uppernode.type == JSONObject.Type.NUMBER)
					{
						return uppernode.n;
					}
				}
			}
			else if (obj.type == JSONObject.Type.NUMBER)
			{
				return obj.n;
			}
			return 0;
		}
		
		/// <summary>
		/// Same lookup as GetFloatForObject but for strings; no match gives an empty string.
		/// </summary>
		private string GetStringForObject(JSONObject obj)
		{
			if (obj.type == JSONObject.Type.ARRAY)
			{
				foreach(JSONObject uppernode in obj.list)
				{
					if (uppernode.type == JSONObject.Type.STRING)
					{
						return uppernode.str;
					}
				}
			}
			else if (obj.type == JSONObject.Type.STRING)
			{
				return obj.str;
			}
			return string.Empty;
		}
		
		/// <summary>
		/// Maps normalized x and y into the bounding box. The radius scales the box's north–south
		/// height in meters by size.
		/// </summary>
		private void CreateSource(string audioFilePath, float x, float y, float size, float bottomLeftLat, float bottomLeftLong, float topRightLat, float topRightLong)
		{
			Debug.Log ("CreateSource");

			string title = Path.GetFileNameWithoutExtension(audioFilePath);
			double latitude = 0.0;
			double longitude = 0.0;
			double radius = 0.0;

			// Both points share bottomLeftLong, so this is the north–south span only.
			double totalDistanceInMeters = DistanceInMeters(bottomLeftLat, bottomLeftLong, topRightLat, bottomLeftLong);

			// y = 0 gives the top-right latitude and y = 1 the bottom-left one. Example: bounds
			// 48.0 and 48.01 with y = 0.25 give 48.0075.
			latitude = bottomLeftLat * y + (double)topRightLat * (1.0-y);
			longitude = topRightLong * x + (double)bottomLeftLong * (1.0-x);
			// Example: a span of 0.01° latitude is about 1113 m, so size 0.1 gives a radius of
			// about 111 m.
			radius = totalDistanceInMeters * (double)size;

			tempGeoSound = new CDataGeoSound();

			tempGeoSound.title = title;
			tempGeoSound.description = title;
			tempGeoSound.creationdate = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
			tempGeoSound.geoSoundClass = GeoSoundClass.bulle;
			if (_monoSpatPageIndex > 0)
			{
				tempGeoSound.geoSoundType = GeoSoundType.stereo;
			}
			else
			{
				tempGeoSound.geoSoundType = GeoSoundType.transitif;
			}
			tempGeoSound.soundFile = string.Empty; //we can't upload the filename with create/edit (has to be separated call)
			tempGeoSound.latitude = latitude;
			tempGeoSound.longitude = longitude;
			tempGeoSound.radius = radius;
			tempGeoSound.published = false;
			tempGeoSound.userdoi = CUser.Instance.CurrentUser.userdoi;
			tempGeoSound.firstname = CUser.Instance.CurrentUser.firstname;
			tempGeoSound.lastname = CUser.Instance.CurrentUser.lastname;
			tempGeoSound.email = CUser.Instance.CurrentUser.email;
			tempGeoSound.usertype = CUser.Instance.CurrentUser.userType;

			SetStatusMessage("Create new source : " + tempGeoSound.title);
			CGeoSound.Instance.createGeoSound(tempGeoSound, CreateGeoSoundDelegate);
		}
		
		/// <summary>
		/// On success it stores the returned identifier, adds a map marker and starts the file
		/// upload; _waiting stays true until the upload callback. On failure it sets _done, and
		/// Update then tears down.
		/// </summary>
		public void CreateGeoSoundDelegate(string action, Dictionary<string, object> j)
		{
			Debug.Log ("Done...");
			if (CError.Instance.IsError(action) == false)
			{
				SetStatusMessage("Source created OK, upload sound : " + _audioFileName);
				tempGeoSound.doi = (string)j["geosound_doi"];
				CGeoSoundMarker.Instance.CreateGeoSoundMarker(tempGeoSound);
				CGeoSound.Instance.updateGeoSoundSoundFile(tempGeoSound.doi, tempGeoSound.geoSoundType, tempGeoSound.title, _audioFilePath, UploadSoundFileDelegate);
				return;
			}
			SetStatusMessage("Network error, trop the process.");
			_done = true;
			IxnoTor.Instance.GetComponent<CGuiError> ().OpenErrorPanel ("createGeoSound");
		}
		
		/// <summary>
		/// On success it copies the server's file name and type into the source and refreshes its
		/// marker. Either way it clears _waiting, which lets Update move to the next source, or
		/// tear down if _done was set.
		/// </summary>
		public void UploadSoundFileDelegate(string action, Dictionary<string, object> j)
		{
			Debug.Log ("Done...");
			if (CError.Instance.IsError(action))
			{
				SetStatusMessage("Network error, trop the process.");
				_done = true;
				IxnoTor.Instance.GetComponent<CGuiError> ().OpenErrorPanel ("updateGeoSoundSoundFile");
			}
			else
			{
				SetStatusMessage("Sound uploaded OK");
				CGeoSound.Instance.updateSoundFile(ref tempGeoSound, j);
				tempGeoSound.soundFileName = (string)j["geosound_soundfilename"];
				tempGeoSound.soundfilesource = string.Empty;
				tempGeoSound.externalsound = false;
				tempGeoSound.geoSoundType = (GeoSoundType)Enum.Parse(typeof(GeoSoundType), j["geosound_type"].ToString(), true);
				CGeoSoundMarker.Instance.UpdateMarkerData(tempGeoSound);
			}

			_waiting = false;
		}

		/// <summary>
		/// Does nothing if the label is not found.
		/// </summary>
		private void SetStatusMessage(string message)
		{
			GameObject statusLabelObj = GameObject.Find("ImportStatusLabel");
			if (statusLabelObj)
			{
				dfLabel statusLabel = statusLabelObj.GetComponent<dfLabel>();
				statusLabel.Text = message;
			}
		}

		/// <summary>
		/// Haversine distance in single precision, using an earth radius in kilometers and
		/// converting the result to meters.
		/// </summary>
		private double DistanceInMeters(float lat1, float lon1, float lat2, float lon2)
		{
			float EARTH_RADIUS = 6378.137f; // Radius of earth in KM
			float lat_diff = lat2 - lat1;
			float lon_diff = lon2 - lon1;
			
			float dLat = lat_diff * Mathf.PI / 180.0f;
			float dLon = lon_diff * Mathf.PI / 180.0f;

			float haversine = Mathf.Sin(dLat/2.0f) * Mathf.Sin(dLat/2.0f) +
				Mathf.Cos(lat1 * Mathf.PI / 180.0f) * Mathf.Cos(lat2 * Mathf.PI / 180.0f) * 
					Mathf.Sin(dLon/2.0f) * Mathf.Sin(dLon/2.0f);
			
			float centralAngle = 2.0f * Mathf.Atan2(Mathf.Sqrt(haversine), Mathf.Sqrt(1.0f-haversine));
			
			float distanceInKm = EARTH_RADIUS * centralAngle;
			return distanceInKm * 1000.0;
		}
	}
}

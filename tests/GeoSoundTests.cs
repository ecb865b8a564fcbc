/*
 * Drives the app through its script commands (clicks, typing, picks, taps on map coordinates) and
 * checks the result both in the views and in the in-process server's records. Every test starts
 * its own App through Start, which can seed server records before launch and then logs a user in.
 * OpenList and OpenFull chain the menu clicks and wait through app.Until until the view reaches
 * the expected state. Server records are looked up by geosound doi, so assertions check what
 * reached the server as well as what the views display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXNOTOR;
using UnitySlippyMap;
using UnityEngine;
using Xunit;
using P = Player.Program;

// Geosounds, driven by the views' controls: consulting (sheet, full panel, lists, favourites) and authoring (create, edit, sound, flags, move, delete, link).
public class GeoSoundTests
{
	/// <summary>
	/// Casts the named control to the requested type, so asking for the wrong control type fails
	/// with a cast exception instead of giving null.
	/// </summary>
	static T Ui<T>(string name) where T : dfControl => (T)P.Control(name);
	static void Run(params string[] lines) { foreach (var l in lines) P.Run(l); }
	/// <summary>
	/// Single throws unless exactly one geosound carries the doi, so a duplicate or deleted record
	/// makes the lookup itself fail.
	/// </summary>
	static Dictionary<string, object> Geo(App app, string doi) => app.Server.Records("geosounds").Single(g => (string)g["geosound_doi"] == doi);
	static CGuiGeoSound Gui => IxnoTor.Instance.GetComponent<CGuiGeoSound>();
	/// <summary>
	/// Stored URLs keep a "{base}" prefix; stripping it gives the server path, e.g.
	/// "{base}/files/market.wav" becomes "/files/market.wav".
	/// </summary>
	static byte[] Stored(App app, object url) => app.Server.GetFile(((string)url).Replace("{base}", ""));
	static List<Dictionary<string, object>> Rows(App app, string kind, string doi) => app.Server.Records(kind).Where(r => (string)r["geosound_doi"] == doi).ToList();
	/// <summary>
	/// Counts only visible children, so rows the list keeps hidden are not taken for entries.
	/// </summary>
	static dfControl[] ListRows(string scroll) => P.Control(scroll).Controls.Where(c => c.IsVisible).ToArray();
	/// <summary>
	/// Reads each visible row's GeoLabel in display order, which the tests compare with
	/// SequenceEqual.
	/// </summary>
	static string[] Titles(string scroll) => ListRows(scroll).Select(r => r.Find<dfLabel>("GeoLabel").Text).ToArray();
	/// <summary>
	/// Advances the engine n steps without waiting on any condition, giving the app time to act
	/// when a test expects nothing to change.
	/// </summary>
	static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Step(); }
	/// <summary>
	/// The indexer throws if the map holds no marker for the doi, so call it only once the marker
	/// is known to exist.
	/// </summary>
	static Marker MarkerOf(string doi) => Map.Instance.GeoMarkers[doi];
	static bool Shown(string panel) => P.Control(panel).IsVisible;

	// The left menu's list of the channel's sounds, until it shows that many rows.
	static void OpenList(App app, int rows = 3)
	{
		App.OpenMenu();
		Run("click GeoSounds");
		// Until fails the assertion if the list never shows exactly that many visible rows, e.g. 2
		// when a seed makes one sound a boundary.
		Assert.True(app.Until(() => ListRows("GeoSoundsScrollPanel").Length == rows));
	}

	// The full panel of a sound, opened from its row of the list.
	static void OpenFull(App app, string title, int rows = 3)
	{
		OpenList(app, rows);
		Run("click GeoLabel@" + title);
		// The null-conditional keeps the wait going while no sound is selected yet.
		Assert.True(app.Until(() => Gui.CurrentGeoSound?.title == title && Shown("GeoSoundPanel")));
	}

	/// <summary>
	/// Creates the temporary cache folder if needed, writes the bytes there and returns the full
	/// path for a "pick" command.
	/// </summary>
	static string File(string name, byte[] data) { var f = System.IO.Path.Combine(Application.temporaryCachePath, name); System.IO.Directory.CreateDirectory(Application.temporaryCachePath); System.IO.File.WriteAllBytes(f, data); return f; }
	/// <summary>
	/// Builds a PCM WAV in memory: one channel, 16-bit samples at 8000 Hz (byte rate 16000, block
	/// align 2), then all-zero samples. The first size field, 36 + 2 * samples, counts everything
	/// after the first eight bytes. Wav(8000) thus holds 16000 data bytes, declares 16036 and is
	/// 16044 bytes long: one second of silence.
	/// </summary>
	static byte[] Wav(int samples) => new byte[] { 82, 73, 70, 70 }.Concat(BitConverter.GetBytes(36 + 2 * samples)).Concat("WAVEfmt "u8.ToArray()).Concat(BitConverter.GetBytes(16))
		.Concat(BitConverter.GetBytes((short)1)).Concat(BitConverter.GetBytes((short)1)).Concat(BitConverter.GetBytes(8000)).Concat(BitConverter.GetBytes(16000))
		.Concat(BitConverter.GetBytes((short)2)).Concat(BitConverter.GetBytes((short)16)).Concat("data"u8.ToArray()).Concat(BitConverter.GetBytes(2 * samples)).Concat(new byte[2 * samples]).ToArray();
	/// <summary>
	/// The seed runs after the App is constructed but before Launched, so the records it edits are
	/// what the app loads at launch; a null user leaves the app logged out.
	/// </summary>
	static App Start(string user = "demo", Action<App> seed = null)
	{
		var app = new App();
		seed?.Invoke(app);
		Assert.True(app.Launched());
		if (user != null) Assert.True(app.LogIn(user));
		return app;
	}

	// A finger on the marker once it is shown (its collider sized to its radius) where the map has placed it.
	static void Tap(App app, string doi, string command = "tap", string after = "")
	{
		// Waits for the marker to exist, for its collider radius to change and for the map to stop
		// being dirty, so the tap lands where the marker finally sits.
		Assert.True(app.Until(() => Map.Instance.GeoMarkers.ContainsKey(doi) && MarkerOf(doi).GetComponent<SphereCollider>().radius != 0.5f && !Map.Instance.IsDirty));
		// Invariant formatting keeps a dot as the decimal separator whatever the culture, so the
		// command still splits into numbers; after appends further arguments, such as " 2 60 0"
		// for a hold.
		P.Run(FormattableString.Invariant($"{command} {MarkerOf(doi).CoordinatesWGS84[0]} {MarkerOf(doi).CoordinatesWGS84[1]}{after}"));
	}

	[Fact]
	public void TappingAMarkerOpensItsSheetWithTheViewCountedAndTheCarouselListed()
	{
		// Started with no user, so the sheet and the view count are checked while logged out.
		using var app = Start(null);
		Tap(app, "gs-canal");
		// Waiting for Next to be enabled lets the sheet load before its header is read.
		Assert.True(app.Until(() => Ui<dfPanel>("Next").enabled));
		Assert.Equal("Canal water", Ui<dfLabel>("FlatGeoSoundPanel/HeaderTitle").Text);
		// Opening the sheet is counted on the server; the count is read as a long, the type the
		// record holds.
		Assert.True(app.Until(() => (long)Geo(app, "gs-canal")["geosound_nbview"] == 4));
		Run("click FlatGeoSoundPanel/CloseButton");
		Assert.True(app.Until(() => !Shown("FlatGeoSoundPanel")));
	}

	[Fact]
	public void ASoundSeenMoreThan32767TimesIsStillOnTheMap()
	{
		// 40000 is beyond the range of a 16-bit signed integer; the seed stores it as a long, the
		// type the other tests read back.
		using var app = Start(null, a => Geo(a, "gs-canal")["geosound_nbview"] = 40000L);
		Assert.True(app.Until(() => Map.Instance.GeoMarkers.ContainsKey("gs-canal")));
	}

	[Fact]
	public void TheSheetsCarouselTurnsAndItsPictureZooms()
	{
		using var app = Start(null);
		Tap(app, "gs-canal");
		Assert.True(app.Until(() => Ui<dfPanel>("Next").enabled));
		Run("click Next");
		// Next turns the carousel, and the shown picture's URL then names the canal's picture.
		Assert.Contains("pic-canal", Ui<dfWebSprite>("Bind_picture").URL);
		Run("click Bind_picture");
		Assert.True(Shown("ZoomPicture"));
		// The zoomed image is requested with zero width and height in its query.
		Assert.EndsWith("width=0&height=0", Ui<dfWebSprite>("ZoomImage").URL);
		// Clicking the zoomed image and then Previous must close the zoom and clear its URL.
		Run("click ZoomImage", "click Previous");
		Assert.False(Shown("ZoomPicture"));
		Assert.Null(Ui<dfWebSprite>("ZoomImage").URL);
	}

	[Fact]
	public void TheSheetOpensItsWebsiteOnlyWhenItHasOne()
	{
		// Only the canal gets a website, written without a scheme.
		using var app = Start(null, a => Geo(a, "gs-canal")["geosound_url"] = "www.example.org/canal");
		Tap(app, "gs-market");
		Assert.True(app.Until(() => Ui<dfLabel>("FlatGeoSoundPanel/HeaderTitle").Text == "Market voices"));
		// The market has none, so its WebSite click must open nothing.
		Run("click WebSite", "click FlatGeoSoundPanel/CloseButton");
		Tap(app, "gs-canal");
		Assert.True(app.Until(() => Ui<dfLabel>("FlatGeoSoundPanel/HeaderTitle").Text == "Canal water"));
		Run("click WebSite");
		Assert.Equal(new[] { "http://www.example.org/canal" }, Application.OpenedURLs.Where(u => !u.Contains("facebook")));
	}

	[Fact]
	public void ASoundIsSharedOnFacebookFromTheSheetAndFromTheFullPanel()
	{
		// The seed sets the canal's class to "geosound" before its full panel is opened.
		using var app = Start(seed: a => Geo(a, "gs-canal")["geosound_class"] = "geosound");
		Tap(app, "gs-market");
		Assert.True(app.Until(() => Ui<dfLabel>("FlatGeoSoundPanel/HeaderTitle").Text == "Market voices"));
		Run("click ShareButton", "click FlatGeoSoundPanel/CloseButton");
		OpenFull(app, "Canal water");
		Assert.True(Ui<dfSprite>("ShareGeoSoundOnFacebook").IsVisible);
		Run("click ShareGeoSoundOnFacebook");
		// "%3D" is an encoded '=', so the part after the last one is the shared doi; the market is
		// shared first from its sheet, then the canal from its full panel.
		Assert.Equal(new[] { "gs-market", "gs-canal" }, Application.OpenedURLs.Where(u => u.Contains("facebook.com/sharer")).Select(u => u.Split("%3D").Last()));
	}

	[Fact]
	public void TheFullPanelRecordsTheViewInTheHistoryAndPlaysItsSound()
	{
		using var app = Start();
		OpenFull(app, "Canal water");
		// Opening the full panel both adds one history row and counts a view.
		Assert.True(app.Until(() => Rows(app, "history", "gs-canal").Count == 1 && (long)Geo(app, "gs-canal")["geosound_nbview"] == 4));
		Assert.True(app.Until(() => Ui<dfSprite>("GeoSoundPanel/Container/AudioSource").IsVisible));
		Run("click SoundTitle");
		// Clicking the title starts the panel's AudioSource; clicking the AudioSource control
		// stops it.
		Assert.True(GameObject.Find("GeoSoundPanel/Container/AudioSource").GetComponent<AudioSource>().isPlaying);
		Run("click GeoSoundPanel/Container/AudioSource");
		Assert.False(GameObject.Find("GeoSoundPanel/Container/AudioSource").GetComponent<AudioSource>().isPlaying);
	}

	[Fact]
	public void TheChannelListIsSearchedAndFilteredToTheSoundsSharedWithMe()
	{
		// Clearing the first share's pending flag gives the SharedWithMe filter one sound to show.
		using var app = Start(seed: a => a.Server.Records("shares")[0]["pending"] = "0");
		OpenList(app);
		Run("click PreviousPage");
		// The list opens on its first page, so PreviousPage is not usable there.
		Assert.False(Ui<dfSprite>("PreviousPage").IsUsable);
		Run("type SearchFor market");
		Assert.True(app.Until(() => Titles("GeoSoundsScrollPanel").SequenceEqual(new[] { "Market voices" })));
		// A "type" with no text empties the search box, bringing all three rows back.
		Run("type SearchFor");
		Assert.True(app.Until(() => ListRows("GeoSoundsScrollPanel").Length == 3));
		Run("check SharedWithMe true");
		Assert.True(app.Until(() => Titles("GeoSoundsScrollPanel").SequenceEqual(new[] { "Market voices" })));
		Run("click GeoSoundListPanel/CloseButton");
		Assert.True(app.Until(() => !Shown("GeoSoundListPanel")));
	}

	[Fact]
	public void ASoundIsLocatedOnTheMapFromTheListAndFromItsSheet()
	{
		using var app = Start();
		OpenList(app);
		Run("click FindLocation@Market voices");
		// The map must centre on the market's coordinates to within 1e-4 degrees, and the list
		// must close.
		Assert.True(app.Until(() => Math.Abs(Map.Instance.CenterWGS84[0] - 2.3862) < 1e-4 && Math.Abs(Map.Instance.CenterWGS84[1] - 48.8869) < 1e-4 && !Shown("GeoSoundListPanel")));
		Tap(app, "gs-canal");
		Assert.True(app.Until(() => Shown("FlatGeoSoundPanel")));
		Run("click FlatGeoSoundPanel/FindLocation");
		// From the sheet the map centres on the canal's longitude, 2.3851, and the sheet closes.
		Assert.True(app.Until(() => Math.Abs(Map.Instance.CenterWGS84[0] - 2.3851) < 1e-4 && !Shown("FlatGeoSoundPanel")));
	}

	[Fact]
	public void AFavouriteIsTickedInThePanelAndTheInfoBoxAndUntickedInTheList()
	{
		// With the bridge made a boundary the list shows two rows, and tapping the bridge opens
		// the info box instead of the sheet.
		using var app = Start(seed: a => Geo(a, "gs-bridge")["geosound_borne"] = "1");
		OpenFull(app, "Canal water", 2);
		Run("check FavoriteCheckbox true");
		// Ticking adds one favourites row and gives the current sound a favourite doi.
		Assert.True(app.Until(() => Rows(app, "favorites", "gs-canal").Count == 1 && !string.IsNullOrEmpty(Gui.CurrentGeoSound.favoriteDoi)));
		Run("click GeoSoundPanel/Container/CloseButton", "click GeoSoundListPanel/CloseButton");
		OpenList(app, 2);
		// Reopening the list shows the favourite already ticked.
		Assert.True(Ui<dfCheckbox>("FavoritesCheckbox@Canal water").IsChecked);
		Run("check FavoritesCheckbox@Canal water false", "click GeoSoundListPanel/CloseButton");
		// Unticking in the list removes the favourites row again.
		Assert.True(app.Until(() => Rows(app, "favorites", "gs-canal").Count == 0 && !Shown("GeoSoundListPanel")));
		Tap(app, "gs-bridge");
		Assert.True(app.Until(() => CGuiGeoSoundInfoMarker.Instance.gameObject.activeSelf));
		Run("check GeoSoundInfoMarker/FavoritesCheckbox true");
		Assert.True(app.Until(() => Rows(app, "favorites", "gs-bridge").Count == 1));
	}

	[Fact]
	public void GeosoundsAreCreatedAtTheMapCentreFromTheNavigationBarAndTheList()
	{
		using var app = Start();
		// The centre is read before any click so the new record can be compared with it exactly.
		var centre = Map.Instance.CenterWGS84;
		// Counts are taken first because creating adds one geosound and one channel link.
		int geosounds = app.Server.Records("geosounds").Count, links = app.Server.Records("chanlinks").Count;
		Assert.True(app.Until(() => P.Control("NavigationPanel/AddGeoSound").gameObject.activeSelf));
		Run("click NavigationPanel/AddGeoSound");
		Assert.True(app.Until(() => app.Server.Records("geosounds").Count == geosounds + 1 && app.Server.Records("chanlinks").Count == links + 1));
		var g = app.Server.Records("geosounds").Last();
		// The new sound sits exactly at the map centre and belongs to the logged-in user, u-demo.
		Assert.Equal((centre[0], centre[1], "u-demo"), ((double)g["longitude"], (double)g["latitude"], (string)g["userdoi"]));
		Assert.Contains(app.Server.Records("chanlinks"), l => (string)l["geosound_doi"] == (string)g["geosound_doi"] && (string)l["channel_doi"] == "ch-villette");
		Assert.True(app.Until(() => Map.Instance.GeoMarkers.ContainsKey((string)g["geosound_doi"])));
		// The list now shows four rows, the new sound included.
		OpenList(app, 4);
		Run("click CreateButton");
		// CreateButton in the list adds a second sound and closes the list.
		Assert.True(app.Until(() => app.Server.Records("geosounds").Count == geosounds + 2 && !Shown("GeoSoundListPanel")));
	}

	[Fact]
	public void CreatingIsRefusedOnThePublicChannel()
	{
		using var app = Start();
		// ChooseChannel switches to the public channel before the button is tried.
		Assert.True(app.ChooseChannel("Ressources publiques", CChannel.PUBLIC));
		Assert.True(app.Until(() => Shown("NavigationPanel/AddGeoSound")));
		Run("click NavigationPanel/AddGeoSound");
		Assert.True(app.Until(() => Shown("InformationMessagePanel")));
		// The refusal shows a message, and the server still holds its four geosounds.
		Assert.Equal(4, app.Server.Records("geosounds").Count);
	}

	[Fact]
	public void TextTypeAndCoordinatesAreEditedAndTheMarkerFollows()
	{
		using var app = Start();
		OpenFull(app, "Canal water");
		// Select index 3 gives the type "ambient", as checked below; only the title, type and
		// latitude fields are typed.
		Run("click EditNPSE", "type BindEdit_title Canal at dusk", "select GeoSoundTDPanel/BindEdit_geoSoundType 3", "type BindEdit_latitude 48.8878", "click GeoSoundTDPanel/UpdateButton");
		Assert.True(app.Until(() => Ui<dfLabel>("GeoSoundPanel/Container/Bind_title").Text == "Canal at dusk" && !Shown("GeoSoundTDPanel")));
		Assert.Equal(("Canal at dusk", "ambient", 48.8878), ((string)Geo(app, "gs-canal")["geosound_title"], (string)Geo(app, "gs-canal")["geosound_type"], (double)Geo(app, "gs-canal")["latitude"]));
		Run("click GeoSoundPanel/Container/CloseButton", "click GeoSoundListPanel/CloseButton");
		// Once the panels are closed, the marker's data and latitude follow the edit, the latitude
		// within 1e-6.
		Assert.True(app.Until(() => MarkerOf("gs-canal").DataMonoGeoSound.title == "Canal at dusk" && Math.Abs(MarkerOf("gs-canal").CoordinatesWGS84[1] - 48.8878) < 1e-6));
	}

	[Fact]
	public void AnEmptyTitleIsRefusedWithTheErrorAndTheFormIsClosedUnsaved()
	{
		using var app = Start();
		OpenFull(app, "Canal water");
		// Typing nothing empties the title before Update is clicked.
		Run("click EditNPSE", "type BindEdit_title", "click GeoSoundTDPanel/UpdateButton");
		Assert.True(app.Until(() => Shown("ErrorPanel")));
		Assert.Equal("Vous n'avez pas indiqué de titre", Ui<dfLabel>("ErrorPanel/InformationMessageContent").Text);
		// The record keeps its old title.
		Assert.Equal("Canal water", (string)Geo(app, "gs-canal")["geosound_title"]);
		// Closing the form after the error hides it without saving.
		Run("click GeoSoundTDPanel/CloseButton");
		Assert.True(app.Until(() => !Shown("GeoSoundTDPanel")));
	}

	[Fact]
	public void APickedImageBecomesThePictureAndAnotherFileIsRefused()
	{
		using var app = Start();
		OpenFull(app, "Canal water");
		// GetValueOrDefault gives null for a record without a picture field, so the comparison
		// works either way.
		var before = Geo(app, "gs-canal").GetValueOrDefault("geosound_picture");
		// Text bytes saved under a .png name must be refused as an image, leaving the picture as
		// it was.
		Run("click UpdatePicture", "pick image " + File("notes.png", "not a picture"u8.ToArray()));
		Assert.True(app.Until(() => Shown("ErrorPanel")));
		Assert.Equal(before, Geo(app, "gs-canal").GetValueOrDefault("geosound_picture"));
		Run("click UpdatePicture", "pick image " + App.Picture("photo.png"));
		// A valid picture fills the current sound's picture, and the panel shows its thumbnail
		// URL.
		Assert.True(app.Until(() => Gui.CurrentGeoSound.picture != ""));
		Assert.Equal(Gui.CurrentGeoSound.thumbpicture, Ui<dfWebSprite>("GeoSoundPanel/Container/Bind_picture").URL);
		// App.Corners reads the stored file, so this checks the uploaded bytes and not only the
		// URL.
		Assert.Equal("255,0,0 0,0,255", App.Corners(Stored(app, Geo(app, "gs-canal")["geosound_picture"])));
	}

	[Fact]
	public void APickedSoundFileIsUploadedAndTheMarkerPlaysIt()
	{
		using var app = Start();
		OpenFull(app, "Lift bridge");
		// The sound is picked from a file, named "Bridge" and sent with Update.
		Run("click EditMp3Sound", "click BrowseSound", "pick audio " + File("bridge.wav", Wav(8000)), "type GeoSoundSoundPanel/BindEdit_soundfilename Bridge", "click GeoSoundSoundPanel/UpdateButton");
		// Done means the name is set and both the sound panel and the waiting panel are hidden.
		Assert.True(app.Until(() => Gui.CurrentGeoSound.soundFileName == "Bridge" && !Shown("GeoSoundSoundPanel") && !Shown("WaitingPanel")));
		// The stored file must equal the generated WAV byte for byte.
		Assert.Equal(Wav(8000), Stored(app, Geo(app, "gs-bridge")["geosound_soundfile"]));
		// The sound URL the GUI holds must lead, through its path, to the same stored bytes.
		Assert.Equal(Wav(8000), app.Server.GetFile(new Uri(Gui.CurrentGeoSound.soundFile).AbsolutePath));
	}

	[Fact]
	public void WithNoSoundChosenOkIsDisabledAndSendsNothing()
	{
		using var app = Start();
		OpenFull(app, "Canal water");
		var canal = Geo(app, "gs-canal")["geosound_soundfile"];
		// "pick audio" without a path leaves no sound chosen.
		Run("click EditMp3Sound", "click BrowseSound", "pick audio", "click GeoSoundSoundPanel/UpdateButton");
		// Thirty steps give any upload time to start before checking that none did.
		Frames(30);
		Assert.False(Ui<dfButton>("GeoSoundSoundPanel/UpdateButton").IsEnabled);
		Assert.False(Shown("WaitingPanel"));
		Assert.True(Shown("GeoSoundSoundPanel"));
		Assert.Equal(canal, Geo(app, "gs-canal")["geosound_soundfile"]);
	}

	[Fact]
	public void ARecordedSoundIsSavedAsWavAndUploaded()
	{
		using var app = Start();
		OpenFull(app, "Lift bridge");
		Run("click EditMp3Sound", "click BrowseMicrophone");
		Frames(2);
		// A recording of about a second, confirmed with OK and then Update, must be stored as a
		// WAV.
		Run("click RecordButton", "wait 1", "click RecordButton", "click OKButton", "click GeoSoundSoundPanel/UpdateButton");
		Assert.True(app.Until(() => (string)Geo(app, "gs-bridge")["geosound_soundfile"] != ""));
		var wav = Stored(app, Geo(app, "gs-bridge")["geosound_soundfile"]);
		Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
		// The recorded duration only has to fall between 0.9 and 19 seconds.
		Assert.InRange((double)Geo(app, "gs-bridge")["geosound_duration"], 0.9, 19);
	}

	[Fact]
	public void ASoundOfMyLibraryIsReused()
	{
		// The seed adds one library sound owned by u-demo, whose file is the one the market sound
		// uses.
		using var app = Start(seed: a => a.Server.Records("sounds").Add(new Dictionary<string, object> { ["sound_doi"] = "snd-market", ["userdoi"] = "u-demo",
			["sound_soundfile"] = "{base}/files/market.wav", ["sound_soundfilename"] = "market", ["sound_soundfilesource"] = "", ["sound_externalsound"] = "0", ["sound_duration"] = 1.0, ["sound_creationdate"] = "" }));
		OpenFull(app, "Lift bridge");
		Run("click EditMp3Sound", "click BrowseLibrary");
		Assert.True(app.Until(() => ListRows("SoundLibraryPanel/SoundScrollPanel").Length == 1));
		// After the library sound is picked, emptying the file field leaves nothing to send, so
		// Update must not bring up the waiting panel.
		Run("click SoundLabel@market", "type GeoSoundSoundPanel/BindEdit_soundfile", "click GeoSoundSoundPanel/UpdateButton");
		Frames(30);
		Assert.False(Shown("WaitingPanel"));
		// The second pick is sent unchanged, so Update this time stores the library sound.
		Run("click BrowseLibrary");
		Assert.True(app.Until(() => ListRows("SoundLibraryPanel/SoundScrollPanel").Length == 1));
		Run("click SoundLabel@market");
		Assert.True(app.Until(() => !Shown("SoundLibraryPanel")));
		Run("click GeoSoundSoundPanel/UpdateButton");
		Assert.True(app.Until(() => (string)Geo(app, "gs-bridge")["geosound_soundfilename"] == "market"));
		// The bridge ends up with the same sound file as the market sound.
		Assert.Equal(Geo(app, "gs-market")["geosound_soundfile"], Geo(app, "gs-bridge")["geosound_soundfile"]);
	}

	[Fact]
	public void AStreamedUrlIsCheckedThenSetAndABadOneRefused()
	{
		using var app = Start();
		OpenFull(app, "Lift bridge");
		Run("click EditSoundCloudSound");
		Assert.True(Shown("GeoSoundSoundCloudPanel"));
		// Text that is not a stream URL fails the check, shows an error and leaves OK disabled.
		Run("type BindEdit_soundcloudfile not a stream", "click CheckButton");
		Assert.True(app.Until(() => Shown("ErrorPanel")));
		Assert.False(Ui<dfButton>("GeoSoundSoundCloudPanel/UpdateButton").IsEnabled);
		Run("type BindEdit_soundcloudfile https://stream.example.org/live/bridge-ambience", "click CheckButton");
		Assert.True(app.Until(() => Ui<dfButton>("GeoSoundSoundCloudPanel/UpdateButton").IsEnabled));
		// The name comes from the URL's last path segment with the hyphen made a space:
		// "bridge-ambience" gives "bridge ambience".
		Assert.Equal("bridge ambience", Ui<dfTextbox>("GeoSoundSoundCloudPanel/BindEdit_soundfilename").Text);
		Run("click GeoSoundSoundCloudPanel/UpdateButton");
		// Saving marks the sound external and stores the stream URL itself as the sound file.
		Assert.True(app.Until(() => (string)Geo(app, "gs-bridge")["externalsound"] == "1" && !Shown("GeoSoundSoundCloudPanel")));
		Assert.Equal("https://stream.example.org/live/bridge-ambience", Geo(app, "gs-bridge")["geosound_soundfile"]);
	}

	[Fact]
	public void PublishedAndInSituFlagsReachTheServerAndTheMarker()
	{
		using var app = Start();
		OpenFull(app, "Lift bridge");
		// Ticking is enough; no Update click follows.
		Run("check PublishedCheckbox true", "check InSituCheckbox true");
		// GetValueOrDefault lets the wait go on while the record has no insitu field yet.
		Assert.True(app.Until(() => (string)Geo(app, "gs-bridge")["geosound_published"] == "1" && (string)Geo(app, "gs-bridge").GetValueOrDefault("geosound_insitu") == "1"));
		Run("click GeoSoundPanel/Container/CloseButton", "click GeoSoundListPanel/CloseButton");
		// After the panels close, the marker's data must carry both flags.
		Assert.True(app.Until(() => Map.Instance.GeoMarkers.ContainsKey("gs-bridge") && MarkerOf("gs-bridge").DataMonoGeoSound.insitu && MarkerOf("gs-bridge").DataMonoGeoSound.published));
	}

	[Fact]
	public void OnlyAProMakesASoundABoundary()
	{
		// Each app lives in its own using scope, so the demo app is disposed before the guide app
		// starts.
		using (var demo = Start())
		{
			OpenFull(demo, "Lift bridge");
			Run("check BorneCheckbox true");
			Frames(30);
			// After thirty steps the demo user's tick must have left the flag at "0".
			Assert.Equal("0", (string)Geo(demo, "gs-bridge")["geosound_borne"]);
		}
		// The guide user, in a fresh app, can set it.
		using var app = Start("guide");
		OpenFull(app, "Market voices");
		Run("check BorneCheckbox true");
		Assert.True(app.Until(() => (string)Geo(app, "gs-market")["geosound_borne"] == "1"));
	}

	[Fact]
	public void HoldingMyMarkerMovesItAndItsSlidersSetRadiusAndVolume()
	{
		using var app = Start();
		// " 2 60 0" extends the hold command; on the user's own canal the marker editor opens.
		Tap(app, "gs-canal", "hold", " 2 60 0");
		Assert.True(CGuiGeoSoundMarker.Instance.gameObject.activeSelf);
		Run("slide RadiusSlider 70", "slide VolumeSlider 0.5");
		Frames(2);
		Run("click BringToLoc");
		// BringToLoc sends the slider values and closes the editor.
		Assert.True(app.Until(() => (double)Geo(app, "gs-canal")["radius"] == 70 && (double)Geo(app, "gs-canal")["geosound_volume"] == 0.5));
		Assert.False(CGuiGeoSoundMarker.Instance.gameObject.activeSelf);
		// The hold moved the sound east of 2.3852, and the marker sits where the record says, to
		// six digits.
		Assert.True((double)Geo(app, "gs-canal")["longitude"] > 2.3852);
		Assert.Equal((double)Geo(app, "gs-canal")["longitude"], MarkerOf("gs-canal").CoordinatesWGS84[0], 6);
		Assert.Equal(70, MarkerOf("gs-canal").RadiusInMeters);
	}

	[Fact]
	public void ASoundOfAnotherUserIsNotMovedByHoldingIt()
	{
		using var app = Start();
		// The same hold on the market, another user's sound, must not open the editor.
		Tap(app, "gs-market", "hold", " 2 60 0");
		Assert.False(CGuiGeoSoundMarker.Instance.gameObject.activeSelf);
		// Its marker stays at longitude 2.3862.
		Assert.Equal(2.3862, MarkerOf("gs-market").CoordinatesWGS84[0], 6);
	}

	[Fact]
	public void ABoundaryMarkerIsDeletedFromItsInfoBox()
	{
		// Made a boundary, the canal opens the info box on a tap, which holds the Delete button.
		using var app = Start(seed: a => Geo(a, "gs-canal")["geosound_borne"] = "1");
		Tap(app, "gs-canal");
		Assert.True(app.Until(() => CGuiGeoSoundInfoMarker.Instance.gameObject.activeSelf));
		// Delete asks for confirmation, answered with ValidateButton.
		Run("click GeoSoundInfoMarker/Delete", "click ValidateButton");
		Assert.True(app.Until(() => !app.Server.Records("geosounds").Any(g => (string)g["geosound_doi"] == "gs-canal")));
		Assert.False(Map.Instance.GeoMarkers.ContainsKey("gs-canal"));
		// Deleting removes the record, the marker and every channel link of the sound.
		Assert.Empty(Rows(app, "chanlinks", "gs-canal"));
	}

	[Fact]
	public void MySoundIsDeletedFromTheListAndAnotherUsersCannotBe()
	{
		using var app = Start();
		OpenList(app);
		// The Delete button of another user's sound is not usable.
		Assert.False(Ui<dfButton>("DeleteGeoSound@Market voices").IsUsable);
		Run("click DeleteGeoSound@Lift bridge", "click ValidateButton");
		Assert.True(app.Until(() => !app.Server.Records("geosounds").Any(g => (string)g["geosound_doi"] == "gs-bridge")));
		// The two remaining rows keep their order.
		Assert.Equal(new[] { "Market voices", "Canal water" }, Titles("GeoSoundsScrollPanel"));
	}

	[Fact]
	public void AProAddsHisSoundToTheCurrentChannelThroughTheSelector()
	{
		using (var demo = Start())
		{
			// For the demo user as seeded, AddButton stays unusable even after thirty steps.
			OpenList(demo);
			Frames(30);
			Assert.False(Ui<dfButton>("AddButton").IsUsable);
		}
		using var app = Start(seed: a =>
		{
			// Making demo a Pro in the seed unlocks AddButton.
			a.Server.Records("users").Single(u => (string)u["userdoi"] == "u-demo")["userType"] = "Pro";
			// The copy constructor gives gs-lock all of the bridge's fields, owner included, with
			// its own doi and title but no channel link, so it is the one sound the selector
			// offers.
			a.Server.Records("geosounds").Add(new Dictionary<string, object>(Geo(a, "gs-bridge")) { ["geosound_doi"] = "gs-lock", ["geosound_title"] = "Lock gates" });
		});
		OpenList(app);
		Assert.True(app.Until(() => Ui<dfButton>("AddButton").IsUsable));
		Run("click AddButton");
		Assert.True(app.Until(() => Titles("GeoSoundSelectorPanel/GeoSoundsScrollPanel").SequenceEqual(new[] { "Lock gates" })));
		Run("click GeoLabel@Lock gates");
		// Choosing it adds exactly one channel link.
		Assert.True(app.Until(() => Rows(app, "chanlinks", "gs-lock").Count == 1));
		Run("click GeoSoundSelectorPanel/CloseButton");
		// Once the selector closes, the channel list shows four rows.
		Assert.True(app.Until(() => ListRows("GeoSoundsScrollPanel").Length == 4 && !Shown("GeoSoundSelectorPanel")));
	}
}

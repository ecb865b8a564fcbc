using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EVENTS;
using IXNOTOR;
using UnitySlippyMap;
using UnityEngine;
using Xunit;
using static App;
using P = Player.Program;

// Jobs on geosounds: consulting (sheet, full panel, lists, favourites) and authoring (create, edit, sound, flags, move, delete, link).
public class GeoSoundTests
{
	static T Ui<T>(string name) where T : dfControl => (T)P.Control(name);
	static Dictionary<string, object> Geo(App app, string doi) => app.Server.Records("geosounds").Single(g => (string)g["geosound_doi"] == doi);
	static CGuiGeoSound Gui => IxnoTor.Instance.GetComponent<CGuiGeoSound>();
	static byte[] Stored(App app, object url) => app.Server.GetFile(((string)url).Replace("{base}", ""));
	static List<Dictionary<string, object>> Rows(App app, string kind, string doi) => app.Server.Records(kind).Where(r => (string)r["geosound_doi"] == doi).ToList();
	static dfControl[] ListRows(string scroll) => P.Control(scroll).Controls.Where(c => c.IsVisible).ToArray();
	static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Step(); }
	static Marker MarkerOf(string doi) => Map.Instance.GeoMarkers[doi];

	// The full panel of one of demo's geosounds, opened as a list row or the map does.
	static void OpenFull(App app, string doi)
	{
		Gui.OpenGeoSoundPanel(doi);
		Assert.True(app.Until(() => Gui.CurrentGeoSound?.doi == doi && P.Control("GeoSoundPanel").IsVisible));
	}

	static string File(string name, byte[] data) { var f = System.IO.Path.Combine(Application.temporaryCachePath, name); System.IO.Directory.CreateDirectory(Application.temporaryCachePath); System.IO.File.WriteAllBytes(f, data); return f; }
	static byte[] Wav(int samples) => new byte[] { 82, 73, 70, 70 }.Concat(BitConverter.GetBytes(36 + 2 * samples)).Concat("WAVEfmt "u8.ToArray()).Concat(BitConverter.GetBytes(16))
		.Concat(BitConverter.GetBytes((short)1)).Concat(BitConverter.GetBytes((short)1)).Concat(BitConverter.GetBytes(8000)).Concat(BitConverter.GetBytes(16000))
		.Concat(BitConverter.GetBytes((short)2)).Concat(BitConverter.GetBytes((short)16)).Concat("data"u8.ToArray()).Concat(BitConverter.GetBytes(2 * samples)).Concat(new byte[2 * samples]).ToArray();
	static byte[] Png(int w, int h) => new byte[] { 0x89, 0x50, 0x4E, 0x47, 13, 10, 26, 10, 0, 0, 0, 13 }.Concat("IHDR"u8.ToArray())
		.Concat(BitConverter.GetBytes(w).Reverse()).Concat(BitConverter.GetBytes(h).Reverse()).Concat(new byte[] { 8, 6, 0, 0, 0, 0, 0, 0, 0 }).ToArray();

	static App Start(bool login = true, Action<App> seed = null)
	{
		var app = new App();
		seed?.Invoke(app);
		Assert.True(app.Launched());
		if (!login) return app;
		Assert.True(app.LogIn("demo"));
		return app;
	}

	// A finger on the marker once it is shown (its collider sized to its radius).
	static void Tap(App app, string doi)
	{
		var m = Map.Instance.GeoMarkers[doi];
		Assert.True(app.Until(() => m.GetComponent<SphereCollider>().radius != 0.5f));
		P.Run(FormattableString.Invariant($"tap {m.CoordinatesWGS84[0]} {m.CoordinatesWGS84[1]}"));
	}

	[Fact]
	public void TappingAMarkerOpensItsSheetWithViewsCountedAndTheCarousel()
	{
		using var app = Start(false, a => Geo(a, "gs-canal")["geosound_url"] = "www.example.org/canal");
		Tap(app, "gs-canal");
		app.Until(() => Ui<dfPanel>("Next").enabled, 200);
		Assert.True(Ui<dfPanel>("Next").enabled, $"{P.Control("Next")} {Ui<dfLabel>("FlatGeoSoundPanel/HeaderTitle").Text} {CError.Instance.IsError("listGeoSoundPicture")} {string.Join(",", app.Server.Records("pictures").Select(p => string.Join(";", p.Select(kv => kv.Key + "=" + kv.Value))))}");
		Assert.Equal("Canal water", Ui<dfLabel>("FlatGeoSoundPanel/HeaderTitle").Text);
		Assert.True(app.Until(() => (long)Geo(app, "gs-canal")["geosound_nbview"] == 4));
		var picture = Ui<dfWebSprite>("Bind_picture");
		Raise(GameEventType.NextPage, "CGuiFlatGeoSound");
		Assert.Contains("pic-canal", picture.URL);
		Assert.EndsWith("width=0&height=0", Ui<dfWebSprite>("ZoomImage").URL);
		Raise(GameEventType.PreviousPage, "CGuiFlatGeoSound");
		Assert.Null(Ui<dfWebSprite>("ZoomImage").URL);
		Assert.False(Ui<dfScrollPanel>("ZoomPicture").IsVisible);
		P.Call("CGuiFlatGeoSound", "OpenURL");
		Raise(GameEventType.ShareOnFaceBook, "CGuiFlatGeoSound");
		Assert.Contains("http://www.example.org/canal", Application.OpenedURLs);
		Assert.Contains(Application.OpenedURLs, u => u.Contains("facebook.com/sharer") && u.Contains("gs-canal"));
	}

	[Fact]
	public void TheFullPanelRecordsTheViewInTheHistoryAndPlaysItsSound()
	{
		using var app = Start();
		OpenFull(app, "gs-canal");
		Assert.Equal("Canal water", Ui<dfLabel>("GeoSoundPanel/Container/Bind_title").Text);
		Assert.True(app.Until(() => Rows(app, "history", "gs-canal").Count == 1 && (long)Geo(app, "gs-canal")["geosound_nbview"] == 4));
		Assert.True(app.Until(() => Ui<dfSprite>("GeoSoundPanel/Container/AudioSource").IsVisible));
		Raise(GameEventType.ToggleSound, "CGuiGeoSound");
		Assert.True(GameObject.Find("GeoSoundPanel/Container/AudioSource").GetComponent<AudioSource>().isPlaying);
	}

	[Fact]
	public void TheChannelListIsSearchedFilteredAndLocatesASoundOnTheMap()
	{
		using var app = Start();
		Raise(GameEventType.Open, "CGuiGeoSoundList");
		Assert.True(app.Until(() => ListRows("GeoSoundsScrollPanel").Length == 3));
		P.Call("CGuiGeoSoundList", "SearchFor", "SearchFor", "market");
		Assert.True(app.Until(() => ListRows("GeoSoundsScrollPanel").Length == 1));
		var row = ListRows("GeoSoundsScrollPanel")[0];
		Assert.Equal("Market voices", row.Find<dfLabel>("GeoLabel").Text);
		Raise(GameEventType.FindLocationOnTheMap, "CGuiGeoSoundList", row.Find<dfLabel>("GeoLabel"));
		Assert.True(app.Until(() => Math.Abs(Map.Instance.CenterWGS84[0] - 2.3862) < 1e-4 && Math.Abs(Map.Instance.CenterWGS84[1] - 48.8869) < 1e-4));
		P.Call("CGuiGeoSoundList", "ToggleSharedWithMe");
		Assert.True(app.Until(() => ListRows("GeoSoundsScrollPanel").Length == 0));
	}

	[Fact]
	public void AFavouriteIsAddedInThePanelAndRemovedInTheList()
	{
		using var app = Start();
		OpenFull(app, "gs-canal");
		Ui<dfCheckbox>("FavoriteCheckbox").DoCheck(true);
		P.Call("CGuiGeoSound", "ToggleFavorites", "FavoriteCheckbox", "true");
		Assert.True(app.Until(() => Rows(app, "favorites", "gs-canal").Count == 1 && !string.IsNullOrEmpty(Gui.CurrentGeoSound.favoriteDoi)));
		Raise(GameEventType.Open, "CGuiGeoSoundList");
		Assert.True(app.Until(() => ListRows("GeoSoundsScrollPanel").Length == 3));
		var fav = ListRows("GeoSoundsScrollPanel").Single(r => r.Find<dfLabel>("GeoLabel").Text == "Canal water").Find<dfCheckbox>("FavoritesCheckbox");
		Assert.True(fav.IsChecked);
		fav.IsChecked = false;
		Raise(GameEventType.ToggleFavorites, "CGuiGeoSoundList", fav);
		Assert.True(app.Until(() => Rows(app, "favorites", "gs-canal").Count == 0));
	}

	[Fact]
	public void AGeosoundIsCreatedAtTheMapCentreLinkedToTheChannelAndShownOnTheMap()
	{
		using var app = Start();
		var centre = Map.Instance.CenterWGS84;
		int geosounds = app.Server.Records("geosounds").Count, links = app.Server.Records("chanlinks").Count;
		Assert.True(app.Until(() => P.Control("NavigationPanel/AddGeoSound").gameObject.activeSelf));
		P.Run("click NavigationPanel/AddGeoSound");
		Assert.True(app.Until(() => app.Server.Records("geosounds").Count == geosounds + 1 && app.Server.Records("chanlinks").Count == links + 1));
		var g = app.Server.Records("geosounds").Last();
		var doi = (string)g["geosound_doi"];
		Assert.Equal((centre[0], centre[1], "u-demo"), ((double)g["longitude"], (double)g["latitude"], (string)g["userdoi"]));
		Assert.Contains(app.Server.Records("chanlinks"), l => (string)l["geosound_doi"] == doi && (string)l["channel_doi"] == "ch-villette");
		Assert.True(app.Until(() => Map.Instance.GeoMarkers.ContainsKey(doi)));
	}

	[Fact]
	public void CreatingIsRefusedOnThePublicChannel()
	{
		using var app = Start();
		CChannel.Instance.SetCurrentChannelToPublic();
		Gui.CreateGeoSound();
		Assert.True(app.Until(() => P.Control("InformationMessagePanel").IsVisible));
		Assert.Equal(4, app.Server.Records("geosounds").Count);
	}

	[Fact]
	public void TextTypeAndCoordinatesAreEditedAndTheMarkerFollows()
	{
		using var app = Start();
		OpenFull(app, "gs-canal");
		Raise(GameEventType.OpenGeoSoundTDPanel, "CGuiGeoSound");
		P.Run("type BindEdit_title Canal at dusk");
		P.Run("select GeoSoundTDPanel/BindEdit_geoSoundType 3");
		P.Run("type BindEdit_latitude 48.8878");
		Raise(GameEventType.UpdateGeoSoundTD, "CGuiGeoSound");
		Assert.True(app.Until(() => Ui<dfLabel>("GeoSoundPanel/Container/Bind_title").Text == "Canal at dusk"));
		Assert.Equal(("Canal at dusk", "ambient", 48.8878), ((string)Geo(app, "gs-canal")["geosound_title"], (string)Geo(app, "gs-canal")["geosound_type"], (double)Geo(app, "gs-canal")["latitude"]));
		Raise(GameEventType.CloseGeoSoundPanel, "CGuiGeoSound");
		Assert.True(app.Until(() => MarkerOf("gs-canal").DataMonoGeoSound.title == "Canal at dusk" && Math.Abs(MarkerOf("gs-canal").CoordinatesWGS84[1] - 48.8878) < 1e-6));
	}

	[Fact]
	public void AnEmptyTitleIsRefusedWithTheError()
	{
		using var app = Start();
		OpenFull(app, "gs-canal");
		Raise(GameEventType.OpenGeoSoundTDPanel, "CGuiGeoSound");
		Ui<dfTextbox>("BindEdit_title").DoTextChanged("");
		Raise(GameEventType.UpdateGeoSoundTD, "CGuiGeoSound");
		Assert.True(app.Until(() => P.Control("ErrorPanel").IsVisible));
		Assert.Equal("Canal water", (string)Geo(app, "gs-canal")["geosound_title"]);
	}

	[Fact]
	public void APickedImageBecomesThePicture()
	{
		using var app = Start();
		OpenFull(app, "gs-canal");
		Gui.EditPicture();
		Assert.True(AndroidMediaBrowser.ImageBrowser.Pick(File("photo.png", Png(600, 400))));
		Assert.True(app.Until(() => Gui.CurrentGeoSound.picture != ""));
		Assert.Equal(Gui.CurrentGeoSound.thumbpicture, Ui<dfWebSprite>("GeoSoundPanel/Container/Bind_picture").URL);
		Assert.NotNull(Stored(app, Geo(app, "gs-canal")["geosound_picture"]));
	}

	[Fact]
	public void APickedSoundFileIsUploadedAndTheMarkerPlaysIt()
	{
		using var app = Start();
		OpenFull(app, "gs-bridge");
		Raise(GameEventType.OpenGeoSoundSoundResource, "CGuiGeoSound");
		Raise(GameEventType.BrowseSound, "CGuiGeoSound");
		Assert.True(AndroidMediaBrowser.AudioBrowser.Pick(File("bridge.wav", Wav(8000))));
		P.Run("type GeoSoundSoundPanel/BindEdit_soundfilename Bridge");
		Raise(GameEventType.UpdateGeoSoundSoundResource, "CGuiGeoSound");
		Assert.True(app.Until(() => Gui.CurrentGeoSound.soundFileName == "Bridge"));
		Assert.Equal(Wav(8000), Stored(app, Geo(app, "gs-bridge")["geosound_soundfile"]));
		Assert.Equal(Wav(8000), app.Server.GetFile(new Uri(Gui.CurrentGeoSound.soundFile).AbsolutePath));
	}

	[Fact]
	public void ARecordedSoundIsSavedAsWavAndUploaded()
	{
		using var app = Start();
		OpenFull(app, "gs-bridge");
		Raise(GameEventType.OpenGeoSoundSoundResource, "CGuiGeoSound");
		Raise(GameEventType.BrowseMicrophone, "CGuiGeoSound");
		Frames(2);
		P.Call("SoundRecorder", "ToggleRecord");
		Frames(30);
		P.Call("SoundRecorder", "ToggleRecord");
		P.Call("SoundRecorder", "OKButtonClicked");
		Raise(GameEventType.UpdateGeoSoundSoundResource, "CGuiGeoSound");
		Assert.True(app.Until(() => (string)Geo(app, "gs-bridge")["geosound_soundfile"] != ""));
		var wav = Stored(app, Geo(app, "gs-bridge")["geosound_soundfile"]);
		Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
		Assert.True((double)Geo(app, "gs-bridge")["geosound_duration"] > 0);
	}

	[Fact]
	public void ASoundOfMyLibraryIsReused()
	{
		using var app = Start(true, a => a.Server.Records("sounds").Add(new Dictionary<string, object> { ["sound_doi"] = "snd-market", ["userdoi"] = "u-demo",
			["sound_soundfile"] = "{base}/files/market.wav", ["sound_soundfilename"] = "market", ["sound_soundfilesource"] = "", ["sound_externalsound"] = "0", ["sound_duration"] = 1.0, ["sound_creationdate"] = "" }));
		OpenFull(app, "gs-bridge");
		Raise(GameEventType.OpenGeoSoundSoundResource, "CGuiGeoSound");
		Raise(GameEventType.BrowseLibrary, "CGuiGeoSound");
		Assert.True(app.Until(() => ListRows("SoundLibraryPanel/SoundScrollPanel").Length == 1));
		var row = ListRows("SoundLibraryPanel/SoundScrollPanel")[0];
		Raise(GameEventType.SelectSound, "CGuiSoundLibrary", row.Find<dfLabel>("SoundLabel"));
		Raise(GameEventType.UpdateGeoSoundSoundResource, "CGuiGeoSound");
		Assert.True(app.Until(() => (string)Geo(app, "gs-bridge")["geosound_soundfilename"] == "market"));
		Assert.Equal(Geo(app, "gs-market")["geosound_soundfile"], Geo(app, "gs-bridge")["geosound_soundfile"]);
	}

	[Fact]
	public void AStreamedUrlIsCheckedThenSet()
	{
		using var app = Start();
		OpenFull(app, "gs-bridge");
		Raise(GameEventType.OpenGeoSoundSoundCloudResource, "CGuiGeoSound");
		P.Run("type BindEdit_soundcloudfile https://stream.example.org/live/bridge-ambience");
		Raise(GameEventType.CheckGeoSoundSoundCloudResource, "CGuiGeoSound");
		Assert.True(app.Until(() => Ui<dfButton>("GeoSoundSoundCloudPanel/UpdateButton").IsEnabled));
		Assert.Equal("bridge ambience", Ui<dfTextbox>("GeoSoundSoundCloudPanel/BindEdit_soundfilename").Text);
		Raise(GameEventType.UpdateGeoSoundSoundCloudResource, "CGuiGeoSound");
		Assert.True(app.Until(() => (string)Geo(app, "gs-bridge")["externalsound"] == "1"));
		Assert.Equal("https://stream.example.org/live/bridge-ambience", Geo(app, "gs-bridge")["geosound_soundfile"]);
	}

	[Fact]
	public void PublishedAndInSituFlagsReachTheServerAndTheMarker()
	{
		using var app = Start();
		OpenFull(app, "gs-bridge");
		Assert.False(Ui<dfCheckbox>("BorneCheckbox").enabled);
		Ui<dfCheckbox>("PublishedCheckbox").DoCheck(true);
		P.Call("CGuiGeoSound", "TogglePublished", "PublishedCheckbox", "true");
		Ui<dfCheckbox>("InSituCheckbox").DoCheck(true);
		P.Call("CGuiGeoSound", "ToggleInSitu", "InSituCheckbox", "true");
		Assert.True(app.Until(() => (string)Geo(app, "gs-bridge")["geosound_published"] == "1" && (string)Geo(app, "gs-bridge").GetValueOrDefault("geosound_insitu") == "1"));
		Raise(GameEventType.CloseGeoSoundPanel, "CGuiGeoSound");
		Assert.True(app.Until(() => Map.Instance.GeoMarkers.ContainsKey("gs-bridge") && MarkerOf("gs-bridge").CheckMarkerStatus(MarkerStatusFlag.InSitu)));
	}

	[Fact]
	public void HoldingAMarkerMovesItAndSetsItsRadiusAndVolume()
	{
		using var app = Start();
		var m = MarkerOf("gs-canal");
		Assert.True(app.Until(() => m.GetComponent<SphereCollider>().radius != 0.5f));
		var pos = Camera.main.WorldToScreenPoint(m.transform.position);
		Input.SetMouse(pos, true);
		Assert.True(app.Until(() => CGuiGeoSoundMarker.Instance.gameObject.activeSelf, 200));
		Input.SetMouse(pos, false);
		Frames(2);
		Input.SetMouse(pos, true);
		Frames(2);
		Input.SetMouse(pos + new Vector3(60, 0, 0), true);
		Frames(2);
		Input.SetMouse(pos + new Vector3(60, 0, 0), false);
		CGuiGeoSoundMarker.Instance.radius = 70; CGuiGeoSoundMarker.Instance.volume = 0.5; // what the sliders' bindings write
		Frames(2);
		Input.SetMouse(new Vector3(20, 20, 0), true);
		Frames(2);
		Input.SetMouse(new Vector3(20, 20, 0), false);
		Assert.True(app.Until(() => (double)Geo(app, "gs-canal")["radius"] == 70 && (double)Geo(app, "gs-canal")["geosound_volume"] == 0.5));
		Assert.True((double)Geo(app, "gs-canal")["longitude"] > 2.3852);
		Assert.Equal((double)Geo(app, "gs-canal")["longitude"], m.CoordinatesWGS84[0], 6);
		Assert.Equal(70, m.RadiusInMeters);
	}

	[Fact]
	public void ABoundaryMarkerIsDeletedFromItsInfoBox()
	{
		using var app = Start(true, a => Geo(a, "gs-canal")["geosound_borne"] = "1");
		Tap(app, "gs-canal");
		Assert.True(app.Until(() => CGuiGeoSoundInfoMarker.Instance.gameObject.activeSelf));
		P.Call("CGuiGeoSoundInfoMarker", "DeleteGeoSound", "Delete", null);
		Raise(GameEventType.Validate, "CGuiConfirmation");
		Assert.True(app.Until(() => !app.Server.Records("geosounds").Any(g => (string)g["geosound_doi"] == "gs-canal")));
		Assert.False(Map.Instance.GeoMarkers.ContainsKey("gs-canal"));
		Assert.Empty(Rows(app, "chanlinks", "gs-canal"));
	}

	[Fact]
	public void MySoundIsAddedToTheCurrentChannel()
	{
		using var app = Start(true, a => a.Server.Records("geosounds").Add(new Dictionary<string, object>(Geo(a, "gs-bridge")) { ["geosound_doi"] = "gs-lock", ["geosound_title"] = "Lock gates" }));
		Raise(GameEventType.Open, "CGuiGeoSoundList");
		Assert.True(app.Until(() => ListRows("GeoSoundsScrollPanel").Length == 3));
		Raise(GameEventType.OpenGeoSoundSelector, "CGuiGeoSoundList");
		Assert.True(app.Until(() => ListRows("GeoSoundSelectorPanel/GeoSoundsScrollPanel").Length == 1));
		var row = ListRows("GeoSoundSelectorPanel/GeoSoundsScrollPanel")[0];
		Assert.Equal("Lock gates", row.Find<dfLabel>("GeoLabel").Text);
		Raise(GameEventType.SelectGeoSound, "CGuiGeoSoundSelector", row.Find<dfLabel>("GeoLabel"));
		Assert.True(app.Until(() => Rows(app, "chanlinks", "gs-lock").Count == 1));
		Raise(GameEventType.Close, "CGuiGeoSoundSelector");
		Assert.True(app.Until(() => ListRows("GeoSoundsScrollPanel").Length == 4));
	}
}

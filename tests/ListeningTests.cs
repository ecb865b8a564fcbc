/*
 * Exercises the map, the listener's position and playback through controls, key presses and finger
 * drags. Map.Instance and the location marker carry the assertions: a geosound plays while the
 * listener stands on it, at a volume falling with distance, and the footer and sound list follow
 * what plays. When a test only needs time to pass, it calls app.Until with a predicate that never
 * holds.
 */
using System;
using System.Linq;
using IXNOTOR;
using UnitySlippyMap;
using UnityEngine;
using Xunit;

// The map, the listener's position and listening, from the views' controls.
public class ListeningTests
{
	static CLocation Loc => IxnoTor.Instance.GetComponent<CLocation>();
	static Map M => Map.Instance;
	/// <summary>
	/// Reads the location marker's longitude and latitude afresh on each access.
	/// </summary>
	static double[] Listener => new[] { M.GetLocationMarkerLongitude(), M.GetLocationMarkerLatitude() };
	/// <summary>
	/// Compares both coordinates within eps degrees, 1e-5 by default.
	/// </summary>
	static bool Near(double[] p, double lon, double lat, double eps = 1e-5) => Math.Abs(p[0] - lon) < eps && Math.Abs(p[1] - lat) < eps;
	static Marker Canal => M.GeoMarkers["gs-canal"];
	static Marker Market => M.GeoMarkers["gs-market"];
	static void Run(params string[] lines) { foreach (var l in lines) Player.Program.Run(l); }
	static dfControl C(string name) => Player.Program.Control(name);
	/// <summary>
	/// The predicate never holds, so Until runs to its limit of seconds * 30, e.g. 15 for half a
	/// second; its result is ignored.
	/// </summary>
	static void Wait(App app, float seconds) => app.Until(() => false, (int)(seconds * 30));
	// A finger drags the map from the marker to the listener, so that the listener stands on it.
	static void DragUnderListener(Marker m)
	{
		// The screen offset from the marker to the location marker becomes the drag vector.
		var d = Camera.main.WorldToScreenPoint(GameObject.Find("[location marker]").transform.position) - Camera.main.WorldToScreenPoint(m.transform.position);
		// The hold starts on the marker's coordinates and drags by that offset, bringing the
		// marker under the listener.
		Run(FormattableString.Invariant($"hold {m.CoordinatesWGS84[0]} {m.CoordinatesWGS84[1]} 0 {d.x} {d.y}"));
	}
	[Fact]
	public void TheLeftMenuOpensAndClosesByItsButtonDragsAndItemsAndTakesNoTapWhileClosed()
	{
		using var app = new App();
		var menu = UnityEngine.Object.FindObjectOfType<CGuiLeftMenu>();
		// The panel and ApplicationsButton must agree, both shown or both hidden.
		bool Shown() => C("LeftMenu/MenuPanel").IsShown && C("ApplicationsButton").IsShown;
		bool Hidden() => !C("LeftMenu/MenuPanel").IsShown && !C("ApplicationsButton").IsShown;
		Assert.True(Hidden(), "closed at the launch");
		Assert.True(app.Launched());
		Wait(app, 0.5f);
		// After launch the menu opens without a click.
		Assert.True(menu.IsOpen && Shown(), "the featured channel and the welcome button open it");
		Run("click MenuButton");
		Wait(app, 0.5f);
		Assert.True(!menu.IsOpen && Hidden());
		Run("click ApplicationsButton", "wait 0.5");
		// The Applications tap made while the menu is closed must not open its panel.
		Assert.False(CGuiApplication.Instance.panelOpen, "a closed menu takes no tap");
		// The hold drags 100 to the right.
		Run("click MenuButton", "wait 0.5", "hold 2.3862 48.8869 0.2 100 0");
		Wait(app, 0.5f);
		// A drag to the right opens the menu fully, its panel back at x 0.
		Assert.True(menu.IsOpen && Shown() && C("LeftMenu/MenuPanel").RelativePosition.x == 0, "a drag to the right slides it back open");
		// A drag of 400 to the left closes it.
		Run("hold 2.3862 48.8869 0.2 -400 0");
		Wait(app, 0.5f);
		Assert.True(!menu.IsOpen && Hidden(), "a long drag to the left closes it");
		// Choosing ABOUT opens its panel and closes the menu.
		Run("click MenuButton", "wait 0.5", "click MenuPanel/ABOUT", "wait 0.5");
		Assert.True(C("AboutPanel").IsShown && !menu.IsOpen && Hidden(), "an item closes it");
	}

	[Fact]
	public void GpsModeFollowsTheDeviceAndMapModeGoesBackToTheChannel()
	{
		using var app = new App();
		Assert.True(app.Launched());
		App.OpenMenu();
		// The fix is set before GPS mode is chosen, so the map centres on it straight away.
		Run("gps 2.3840 48.8880", "click SetGpsMode");
		Assert.True(app.Until(() => !Loc.Manual && Near(M.CenterWGS84, 2.3840, 48.8880)));
		// A new fix with a heading moves the centre too.
		Run("gps 2.3830 48.8890 90");
		Assert.True(app.Until(() => Near(M.CenterWGS84, 2.3830, 48.8890)));
		App.OpenMenu();
		Run("click SetMapMode");
		Assert.True(Loc.Manual);
		// Map mode puts the centre back on the channel's point.
		Assert.True(app.Until(() => Near(M.CenterWGS84, 2.3855842, 48.8873776)));
	}

	[Fact]
	public void TheListenerMovesByPadKeysAndTheMap()
	{
		using var app = new App();
		Assert.True(app.Launched());
		var start = Listener;
		// The mouse position is set before the pad drag starts; the drag and thirty steps must
		// move the listener north.
		Input.mousePosition = new Vector3(100, 200, 0);
		var drag = C("LocationPad").DoDragStart(new Vector2(100, 100));
		app.Until(() => false, 30);
		C("LocationPad").DoDragEnd(drag);
		Assert.True(Listener[1] > start[1] + 1e-4, "the pad dragged north");
		var before = Listener;
		Input.SetKey(KeyCode.UpArrow, true);
		app.Until(() => false, 30);
		Input.SetKey(KeyCode.UpArrow, false);
		// Holding the up arrow for thirty steps also walks north.
		Assert.True(Listener[1] > before[1], "the up arrow walks north");
		var centre = M.CenterWGS84;
		// Dragging the map 200 to the left moves it east; BringToLoc then brings the listener to
		// the new centre.
		Run("hold 2.3862 48.8869 0 -200 0", "click BringToLoc");
		Assert.True(M.CenterWGS84[0] > centre[0] + 1e-3, "the map dragged east");
		Assert.True(app.Until(() => Near(Listener, M.CenterWGS84[0], M.CenterWGS84[1])));
	}

	[Fact]
	public void TheMapPansZoomsAndTilts()
	{
		using var app = new App();
		Assert.True(app.Launched());
		// Launch zoom is 17; three ZoomIns stop at 19, and one ZoomOut gives 18.
		Assert.Equal(17, M.CurrentZoom);
		Run("click ZoomIn", "click ZoomIn", "click ZoomIn");
		Assert.Equal(19, M.CurrentZoom);
		Run("click ZoomOut");
		Assert.Equal(18, M.CurrentZoom);
		// Holding Z for two steps zooms past 18.
		Input.SetKey(KeyCode.Z, true);
		app.Until(() => false, 2);
		Input.SetKey(KeyCode.Z, false);
		Assert.True(M.CurrentZoom > 18);
		var centre = M.CenterWGS84;
		Run("hold 2.3862 48.8869 0 -100 0");
		Assert.True(M.CenterWGS84[0] > centre[0], "dragging left moves the map east");
		var tilt = Camera.main.transform.forward.z;
		Run("click ToggleViewButton");
		app.Until(() => false, 30);
		// The toggle tilts the camera, its forward z differing at one decimal place, and the icon
		// becomes icon-2d.
		Assert.NotEqual(tilt, Camera.main.transform.forward.z, 1);
		Assert.Equal("icon-2d", C("Sprite2D3D").GetComponent<dfSprite>().SpriteName);
	}

	[Fact]
	public void EnteringAGeosoundPlaysItAtItsAttenuatedVolumeAndLeavingStopsIt()
	{
		using var app = new App();
		Assert.True(app.Launched());
		// The canal's sound must already be cached at launch.
		Assert.True(CFileCacheManager.Instance.IsFileCached(Canal.DataMonoGeoSound.soundFile));
		Assert.False(Canal.IsPlaying());
		DragUnderListener(Canal);
		Assert.True(app.Until(() => Canal.IsPlaying() && Canal.PlayingSoundVolume > 0.1f));
		var d = Vector3.Distance(GameObject.Find("[location marker]").transform.position, Canal.transform.position);
		// The volume falls linearly from 1 at the centre to 0 at the collider's edge: a listener
		// halfway to the edge hears 0.5, checked to two decimals.
		Assert.Equal(1 - d / Canal.GetComponent<SphereCollider>().radius, Canal.PlayingSoundVolume, 2);
		Assert.True(app.Until(() => C("Footer/GeoSoundBlock/Title").Text == "Canal water"));
		DragUnderListener(Market);
		// Moving onto the market starts it, updates the footer title and stops the canal.
		Assert.True(app.Until(() => Market.IsPlaying() && C("Footer/GeoSoundBlock/Title").Text == "Market voices"));
		Assert.True(app.Until(() => !Canal.IsPlaying()));
		// The market plays once and ends by itself within 90, which also hides the footer block.
		Assert.True(app.Until(() => !Market.IsPlaying() && !C("Footer/GeoSoundBlock").IsVisible, 90), "the one-shot beacon ends by itself");
	}

	[Fact]
	public void TheFooterListsTheNearbySoundsMutesThePlayingOneAndOpensASheet()
	{
		using var app = new App();
		Assert.True(app.Launched());
		DragUnderListener(Canal);
		Assert.True(app.Until(() => Canal.IsPlaying() && Canal.PlayingSoundVolume > 0.1f));
		Run("click SoundListButton");
		var rows = C("SoundScrollPanel");
		// The list holds two rows, with the canal's mute box visible.
		Assert.True(app.Until(() => rows.Controls.Count == 2 && C("SoundCheckBox@Canal water").IsVisible));
		var mute = (dfCheckbox)C("SoundCheckBox@Canal water");
		Run("click SoundCheckBox@Canal water");
		// Muting drops the canal to Marker.MIN_VOLUME; the footer's box then unmutes it and
		// unticks the row.
		Assert.True(app.Until(() => Canal.PlayingSoundVolume == Marker.MIN_VOLUME && mute.IsChecked));
		Run("click Footer/GeoSoundBlock/SoundCheckBox");
		Assert.True(app.Until(() => Canal.PlayingSoundVolume > 0.1f && !mute.IsChecked));
		// A second apart, the list button toggles the list closed and then open.
		Run("wait 1", "click SoundListButton");
		Assert.True(app.Until(() => !C("SoundListPanel").gameObject.activeInHierarchy), "the button closes the list");
		Run("wait 1", "click SoundListButton");
		Assert.True(app.Until(() => rows.Controls.Count == 2 && C("SoundListPanel").gameObject.activeInHierarchy));
		// Clicking a row's title opens that sound's sheet.
		Run("click Title@Market voices");
		Assert.True(app.Until(() => C("FlatGeoSoundPanel").gameObject.activeInHierarchy));
		Assert.Contains(C("FlatGeoSoundPanel").GetComponentsInChildren<dfLabel>(), l => l.Text == "Market voices");
	}

	[Fact]
	public void TheChannelPlaysAsAPlaylistEachSoundToItsEnd()
	{
		using var app = new App();
		Assert.True(app.Launched());
		App.OpenMenu();
		Run("click TogglePlayChannel");
		// Playlist mode plays the market first, moving the listener to its point, then the canal
		// at 2.3851, 48.8876, and leaves the mode at the end.
		Assert.True(app.Until(() => IxnoTor.Instance.PlayListMode && Market.IsPlaying() && C("Footer/GeoSoundBlock/Title").Text == "Market voices" && Near(Listener, 2.3862, 48.8869, 1e-4)));
		Assert.True(app.Until(() => Canal.IsPlaying() && Near(Listener, 2.3851, 48.8876, 1e-4), 60));
		Assert.True(app.Until(() => C("Footer/GeoSoundBlock/Title").Text == "Canal water"));
		Assert.True(app.Until(() => !IxnoTor.Instance.PlayListMode, 60));
	}

	[Fact]
	public void WithTheCacheFilledTheListsComeBackOffline()
	{
		using var app = new App();
		Assert.True(app.Launched() && app.LogIn("demo"));
		App.OpenMenu();
		// Cache mode stores what loads while it is on, here the sound list with three rows.
		Run("click ToggleCacheMode");
		Assert.True(WebController.Instance.CreateCacheMode);
		Run("click SoundListButton");
		var rows = C("SoundScrollPanel");
		Assert.True(app.Until(() => rows.Controls.Count == 3));
		Run("wait 1", "click SoundListButton");
		Assert.True(app.Until(() => rows.Controls.Count == 0), "closed");
		App.OpenMenu();
		// Logging out and in gives a fresh session before the server is stopped.
		Run("click ToggleCacheMode", "click Logout", "click ValidateButton");
		Assert.True(app.Until(() => !CUser.Instance.IsConnected) && app.LogIn("demo"), "another session");
		app.Server.Stop();
		App.OpenMenu();
		Run("click ToggleOfflineMode");
		// Offline mode turns cache mode off, and the sound list comes back from the cache.
		Assert.True(WebController.Instance.OfflineMode && !WebController.Instance.CreateCacheMode);
		Run("click SoundListButton");
		Assert.True(app.Until(() => rows.Controls.Count == 3));
		Run("click ChannelTitle");
		// The channel list was not loaded while caching, so offline it stays empty for 60.
		Assert.False(app.Until(() => C("ChannelListPanel/ChannelScrollPanel").Controls.Count > 0, 60), "the channel list was not cached");
	}

	[Fact]
	public void NoMoreThanTwentySoundsAreLoadedAtOnce()
	{
		using var app = new App();
		// Records are changed under the server's Sync lock, so the server does not read them
		// mid-change.
		lock (app.Server.Sync)
			for (int i = 0; i < 21; i++)
			{
				// Each lap copies the canal record with a new doi and title and links it to
				// ch-villette.
				app.Server.Records("geosounds").Add(new System.Collections.Generic.Dictionary<string, object>(app.Server.Records("geosounds").Single(g => (string)g["geosound_doi"] == "gs-canal")) { ["geosound_doi"] = "gs-lap" + i, ["geosound_title"] = "Lap " + i });
				app.Server.Records("chanlinks").Add(new System.Collections.Generic.Dictionary<string, object> { ["channel_doi"] = "ch-villette", ["geosound_doi"] = "gs-lap" + i });
			}
		Assert.True(app.Launched() && M.GeoMarkers.Count > 21);
		// Of the more than 21 markers, exactly 20 non-stream ones have their sound ready.
		Assert.Equal(20, M.GeoMarkers.Values.Count(m => m.MarkerSoundReady && !m.isStreamLive));
	}

	[Fact]
	public void TheBackKeyAsksBeforeQuitting()
	{
		using var app = new App();
		Assert.True(app.Launched());
		Run("back");
		// The back key shows the quit question and does not quit before it is confirmed.
		Assert.True(app.Until(() => C("ConfirmationContent").Text == CMessage.getMessage(MessageID.MESS_quit)));
		Assert.False(Application.isQuitting);
		Run("click ConfirmationPanel/ValidateButton");
		Assert.True(Application.isQuitting);
	}

	[Fact]
	public void TheBackKeyClosesOnePanelAtATimeTheWelcomeToo()
	{
		using var app = new App();
		Assert.True(app.Until(() => IxnoTor.Instance.applicationLaunched && C("WelcomePanel").IsVisible));
		// On the welcome panel, back closes it without asking to quit.
		Run("back", "wait 0.5");
		Assert.False(C("WelcomePanel").IsVisible || C("ConfirmationPanel").IsVisible);
		Run("click Login", "click LostPasswordButton", "back", "wait 0.5");
		// From the lost-password panel back closes only that panel; another back closes login
		// without a quit prompt.
		Assert.True(C("LoginPanel").IsVisible && !C("LostPasswordPanel").IsVisible);
		Run("back", "wait 0.5");
		Assert.False(C("LoginPanel").IsVisible || C("ConfirmationPanel").IsVisible);
	}
}

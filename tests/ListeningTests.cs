using System;
using System.Linq;
using EVENTS;
using IXNOTOR;
using UnitySlippyMap;
using UnityEngine;
using Xunit;
using static App;

// The map, the listener's position and listening (issue 11).
public class ListeningTests
{
	// What a CButton of the screens does on a click.
	static CLocation Loc => IxnoTor.Instance.GetComponent<CLocation>();
	static Map M => Map.Instance;
	static double[] Listener => new[] { M.GetLocationMarkerLongitude(), M.GetLocationMarkerLatitude() };
	static bool Near(double[] p, double lon, double lat, double eps = 1e-5) => Math.Abs(p[0] - lon) < eps && Math.Abs(p[1] - lat) < eps;
	static Marker Canal => M.GeoMarkers["gs-canal"];
	// A fresh app in the same process as in a new run: the plain singletons (holding a destroyed WebController), the event bus (holding destroyed listeners), the file cache (kept by reference), the loaded-sound count and the map input level start anew.
	[Fact]
	public void GpsModeFollowsTheDeviceAndMapModeGoesBackToTheChannel()
	{
		using var app = new App();
		Assert.True(app.Launched());
		Input.location.Feed(48.8880, 2.3840);
		Player.Program.Control("SetGpsMode").DoClick();
		Assert.True(app.Until(() => !Loc.Manual && Near(M.CenterWGS84, 2.3840, 48.8880)));
		Input.location.Feed(48.8890, 2.3830);
		Assert.True(app.Until(() => Near(M.CenterWGS84, 2.3830, 48.8890)));
		Player.Program.Control("SetMapMode").DoClick();
		Assert.True(Loc.Manual);
		Assert.True(app.Until(() => Near(M.CenterWGS84, 2.3855842, 48.8873776)));
	}

	[Fact]
	public void TheListenerMovesByPadKeysAndNavigationButtons()
	{
		using var app = new App();
		Assert.True(app.Launched());
		var start = Listener;
		Input.mousePosition = new Vector3(100, 200, 0);
		var drag = Player.Program.Control("LocationPad").DoDragStart(new Vector2(100, 100));
		app.Until(() => false, 30);
		Player.Program.Control("LocationPad").DoDragEnd(drag);
		Assert.True(Listener[1] > start[1] + 1e-4, "the pad dragged north");
		var before = Listener;
		Input.SetKey(KeyCode.UpArrow, true);
		app.Until(() => false, 30);
		Input.SetKey(KeyCode.UpArrow, false);
		Assert.True(Listener[1] > before[1], "the up arrow walks north");
		M.CenterWGS84 = new[] { 2.3870, 48.8860 };
		Player.Program.Control("NavigationPanel/BringToLoc").DoClick();
		Assert.True(app.Until(() => Near(Listener, 2.3870, 48.8860)));
		M.CenterWGS84 = new[] { 2.3800, 48.8800 };
		Player.Program.Control("NavigationPanel/GoToLoc").DoClick();
		Assert.True(Near(M.CenterWGS84, Listener[0], Listener[1]));
	}

	[Fact]
	public void TheMapPansZoomsAndTilts()
	{
		using var app = new App();
		Assert.True(app.Launched());
		float zoom = M.CurrentZoom;
		UnityEngine.Object.FindObjectOfType<CLayoutZoom>().MapZoomInClic();
		Assert.Equal(zoom - 1, M.CurrentZoom);
		Input.SetKey(KeyCode.Z, true);
		app.Until(() => false, 2);
		Input.SetKey(KeyCode.Z, false);
		Assert.True(M.CurrentZoom > zoom - 1);
		var centre = M.CenterWGS84;
		Input.SetMouse(new Vector3(400, 300, 0), true);
		app.Until(() => false, 2);
		Input.SetMouse(new Vector3(300, 300, 0), true);
		app.Until(() => false, 2);
		Input.SetMouse(new Vector3(300, 300, 0), false);
		app.Until(() => false, 2);
		Assert.True(M.CenterWGS84[0] > centre[0], "dragging left moves the map east");
		var tilt = Camera.main.transform.forward.z;
		IxnoTor.Instance.ToggleViewMode();
		app.Until(() => false, 30);
		Assert.NotEqual(tilt, Camera.main.transform.forward.z, 1);
	}

	[Fact]
	public void EnteringAGeosoundPlaysItAtItsAttenuatedVolumeAndLeavingStopsIt()
	{
		using var app = new App();
		Assert.True(app.Launched());
		Assert.True(CFileCacheManager.Instance.IsFileCached(Canal.DataMonoGeoSound.soundFile));
		Assert.False(Canal.IsPlaying());
		Loc.JumpToPosition(2.38515, 48.88758);
		Assert.True(app.Until(() => Canal.IsPlaying() && Canal.PlayingSoundVolume > 0.1f));
		var d = Vector3.Distance(GameObject.Find("[location marker]").transform.position, Canal.transform.position);
		Assert.Equal(1 - d / Canal.GetComponent<SphereCollider>().radius, Canal.PlayingSoundVolume, 2);
		Assert.True(app.Until(() => Player.Program.Control("Footer/GeoSoundBlock/Title").Text == "Canal water"));
		UnityEngine.Object.FindObjectOfType<CLayoutFooter>().TogglePlayingGeoSound();
		var rows = Player.Program.Control("SoundScrollPanel");
		Assert.True(app.Until(() => rows.Controls.Count == 2));
		var mute = rows.Controls.Single(r => r.GetComponent<CDataMonoGeoSound>().doi == "gs-canal").Find<dfCheckbox>("SoundCheckBox");
		mute.DoClick();
		Assert.True(app.Until(() => Canal.PlayingSoundVolume == Marker.MIN_VOLUME && mute.IsChecked));
		mute.DoClick();
		Assert.True(app.Until(() => Canal.PlayingSoundVolume > 0.1f && !mute.IsChecked));
		Loc.JumpToPosition(2.3800, 48.8800);
		Assert.True(app.Until(() => !Canal.IsPlaying()));
	}

	[Fact]
	public void TheChannelPlaysAsAPlaylist()
	{
		using var app = new App();
		Assert.True(app.Launched());
		Player.Program.Control("TogglePlayChannel").DoClick();
		Assert.True(app.Until(() => IxnoTor.Instance.PlayListMode));
		var first = M.GeoMarkers.Values.Single(m => m.MarkerSoundPlaying);
		Assert.True(app.Until(() => Near(Listener, first.CoordinatesWGS84[0], first.CoordinatesWGS84[1])));
		Raise(GameEventType.PlayListNextGeoSound, "CLayoutFooter");
		var second = M.GeoMarkers.Values.Single(m => m != first && m.MarkerSoundPlaying);
		Assert.True(app.Until(() => Near(Listener, second.CoordinatesWGS84[0], second.CoordinatesWGS84[1])));
		Raise(GameEventType.PlayListNextGeoSound, "CLayoutFooter");
		Assert.False(IxnoTor.Instance.PlayListMode);
	}

	[Fact]
	public void WithTheCacheFilledTheListsComeBackOffline()
	{
		using var app = new App();
		Assert.True(app.Launched());
		var footer = UnityEngine.Object.FindObjectOfType<CLayoutFooter>();
		Raise(GameEventType.ToggleCreateCacheMode, "CGuiLeftMenu");
		Assert.True(WebController.Instance.CreateCacheMode);
		footer.TogglePlayingGeoSound();
		var rows = Player.Program.Control("SoundScrollPanel");
		Assert.True(app.Until(() => rows.Controls.Count == 2));
		footer.TogglePlayingGeoSound();
		app.Until(() => rows.Controls.Count == 0);
		app.Server.Stop();
		Raise(GameEventType.ToggleOfflineMode, "CGuiLeftMenu");
		Assert.True(WebController.Instance.OfflineMode && !WebController.Instance.CreateCacheMode);
		footer.TogglePlayingGeoSound();
		Assert.True(app.Until(() => rows.Controls.Count == 2));
	}

	[Fact]
	public void ChangingTheLanguageChangesTheOpenPanelsTexts()
	{
		using var app = new App();
		Assert.True(app.Until(() => app.Root.applicationLaunched && CGuiWelcome.Instance != null));
		var title = Player.Program.Control("WelcomeTitle");
		Assert.Equal("BIENVENUE", title.Text);
		CGuiWelcome.Instance.OnSelectedIndexChanged(Player.Program.Control("LanguageSelector"), 1);
		Assert.True(app.Until(() => title.Text == "WELCOME"));
		Raise(GameEventType.Open, "CGuiLeftMenu");
		Assert.Equal("On site", Player.Program.Control("SetGpsMode").Text);
		IxnoTor.Instance.ToggleLanguage();
		Assert.True(app.Until(() => CTextResources.IsLocalReady));
		Raise(GameEventType.Open, "CGuiLeftMenu");
		Assert.Equal("Sur place", Player.Program.Control("SetGpsMode").Text);
		Assert.Equal("FR", Player.Program.Control("ToggleLanguageButton").Text);
	}

	[Fact]
	public void TheInformationPanelsOpenFromTheMenusAndQuitAsksFirst()
	{
		using var app = new App();
		Assert.True(app.Launched());
		Raise(GameEventType.Open, "CGuiLeftMenu");
		foreach (var (item, panel) in new[] { ("ABOUT", "AboutPanel"), ("HELP", "HelpPanel"), ("LEGAL", "LegalPanel"), ("AGREEMENT", "AgreementPanel") })
		{
			Player.Program.Control("MenuPanel/" + item).DoClick();
			Assert.True(app.Until(() => Player.Program.Control(panel).gameObject.activeInHierarchy), panel);
		}
		foreach (var (target, panel) in new[] { ("CGuiIntro", "IntroPanel"), ("CGuiExploreMode", "ExploreModePanel") })
		{
			Raise(GameEventType.Open, target);
			Assert.True(Player.Program.Control(panel).gameObject.activeInHierarchy, panel);
		}
		IxnoTor.Instance.QuitApplication();
		Assert.Equal(CMessage.getMessage(MessageID.MESS_quit), Player.Program.Control("ConfirmationContent").Text);
		Assert.False(Application.isQuitting);
		Player.Program.Control("ConfirmationPanel/ValidateButton").DoClick();
		Assert.True(Application.isQuitting);
	}
}

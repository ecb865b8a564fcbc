/*
 * Tests for composition mode and for a live stream geosound, played through Player.Program script
 * lines. Composition mode forces manual location; without a user it disables adding, and with one
 * it creates geosounds on the server.
 */
using System.Linq;
using IXNOTOR;
using UnitySlippyMap;
using UnityEngine;
using Xunit;
using P = Player.Program;

// Composition mode and a live stream heard near it.
public class CompositionTests
{
	static CompositionModeController Mode => Object.FindObjectOfType<CompositionModeController>();

	[Fact]
	public void CompositionModeOpensByItsButtonAndItsAddButtonCreatesAGeosound()
	{
		using var app = new App();
		Assert.True(app.Launched());
		P.Run("click CompositionModeOnButton");
		P.Run("wait 0.5");
		// Opening the mode switches CLocation to manual positioning.
		Assert.True(Mode.IsOpen && IxnoTor.Instance.GetComponent<CLocation>().Manual);
		Assert.False(P.Control("CompositionModePanel/AddGeoSound").IsUsable, "adding needs a connected user");
		P.Run("click CompositionModeOffButton");
		Assert.False(Mode.IsOpen);
		// The on button is fully visible while the mode is closed and has opacity 0 while it is
		// open.
		Assert.Equal(1, P.Control("CompositionModeOnButton").Opacity);

		Assert.True(app.LogIn("demo"));
		int geosounds = app.Server.Records("geosounds").Count;
		P.Run("click CompositionModeOnButton");
		P.Run("wait 0.5");
		Assert.Equal(0, P.Control("CompositionModeOnButton").Opacity);
		P.Run("click CompositionModePanel/ImportSDScene");
		// Pick returns false because no file picker was opened by the import button.
		Assert.False(UniFileBrowser.Pick("scene.json"), "scene import is off in composition mode");
		P.Run("click CompositionModePanel/AddGeoSound");
		Assert.True(app.Until(() => app.Server.Records("geosounds").Count == geosounds + 1));
		// The new geosound belongs to the logged-in user.
		Assert.Equal("u-demo", app.Server.Records("geosounds").Last()["userdoi"]);
	}

	[Fact]
	public void TheLiveStreamPlaysThroughItsOwnBranchNearIt()
	{
		using var app = new App();
		Assert.True(app.Launched());
		Assert.True(app.LogIn("guide"));
		Assert.True(app.Until(() => Map.Instance.GeoMarkers.ContainsKey("gs-radio")));
		var radio = Map.Instance.GeoMarkers["gs-radio"];
		Assert.True(radio.isStreamLive);
		App.OpenMenu();
		P.Run("click SetGpsMode");
		// A GPS fix placed near the radio marker, which brings it into hearing range.
		P.Run("gps 2.3866 48.8879");
		Assert.True(app.Until(() => radio.IsPlaying()));
		// The stream plays through its own branch, so the marker's own audio source stays silent.
		Assert.False(radio.MarkerAudioSource.isPlaying, "the stream, not the marker's clip, plays");
		Assert.True(app.Until(() => P.Control("Footer/GeoSoundBlock/Title").Text == "Quay live"));
	}

	[Fact]
	public void ALiveStreamThatCannotBeOpenedIsNotTakenAsPlaying()
	{
		using var app = new App();
		// The stream URL is switched to a server file path before launch; the file is not a stream
		// mount.
		lock (app.Server.Sync) app.Server.Records("geosounds").Single(g => (string)g["geosound_doi"] == "gs-radio")["geosound_streamurl"] = "{base}/files/quay-live";
		Assert.True(app.Launched());
		Assert.True(app.LogIn("guide"));
		Assert.True(app.Until(() => Map.Instance.GeoMarkers.ContainsKey("gs-radio")));
		var radio = Map.Instance.GeoMarkers["gs-radio"];
		App.OpenMenu();
		P.Run("click SetGpsMode");
		P.Run("gps 2.3866 48.8879");
		// Until must run out its limit of 900 without the marker counting as playing.
		Assert.False(app.Until(() => radio.IsPlaying(), 900), "the stream's server has no such mount point");
	}
}

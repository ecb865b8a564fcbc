/*
 * Checks the state right after launch, and the live position shared through the server's location
 * interface in GPS mode.
 */
using System;
using System.Linq;
using IXNOTOR;
using UnitySlippyMap;
using UnityEngine;
using Xunit;

public class LaunchTests
{
	[Fact]
	public void TheAppOpensOnTheFeaturedChannelWithItsGeosoundsOnTheMap()
	{
		using var app = new App();
		Assert.True(app.Launched());
		// Single requires exactly one featured channel.
		var highlight = app.Server.Records("channels").Single(c => IxnoServer.WebServer.S(c, "_highlight") == "1");
		Assert.Equal((string)highlight["channel_doi"], CChannel.Instance.CurrentChannel.doi);
		// The stored zoom level is converted to float before being compared with the map's zoom.
		Assert.Equal(System.Convert.ToSingle(highlight["channel_zoomlevel"]), Map.Instance.CurrentZoom);
		Assert.Equal(app.Server.BaseUrl + "/tiles/", UnityEngine.Object.FindObjectOfType<OSMTileLayer>().BaseURL);
		var published = app.Server.Records("geosounds").Where(g => (string)g["geosound_published"] == "1").Select(g => (string)g["geosound_doi"]).ToList();
		Assert.NotEmpty(published);
		// Every published sound must have a marker, and every marker must have downloaded its
		// sound.
		Assert.All(published, doi => Assert.Contains(doi, Map.Instance.GeoMarkers.Keys));
		Assert.All(Map.Instance.GeoMarkers.Values, m => Assert.True(m.MarkerSoundReady, m.MarkerDoi + " sound not downloaded"));
	}

	// In GPS mode a device set to read follows the position another device stores afterwards; one set to send stores its own.
	[Fact]
	public void TheLivePositionIsReadOnceStoredThenSent()
	{
		using var app = new App();
		Assert.True(app.Launched());
		var channel = CChannel.Instance.CurrentChannel.doi;
		// readGPSData is set on the root before GPS mode is chosen.
		app.Root.readGPSData = true;
		App.OpenMenu();
		Player.Program.Run("click SetGpsMode");
		Player.Program.Run("wait 1");
		// A second HTTP client posts a position for the channel, as another device would, once the
		// app is in GPS mode.
		using (var other = new System.Net.Http.HttpClient())
			other.PostAsync(app.Server.BaseUrl + "/interface/location.php?_action=setLocation", new System.Net.Http.FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>
				{ ["_action"] = "setLocation", ["data[channel_doi]"] = channel, ["data[longitude]"] = "2.383", ["data[latitude]"] = "48.889", ["data[heading]"] = "0" })).Wait();
		Assert.True(app.Until(() => Math.Abs(Map.Instance.CenterWGS84[0] - 2.3830) < 1e-4 && Math.Abs(Map.Instance.CenterWGS84[1] - 48.8890) < 1e-4));
		App.OpenMenu();
		Player.Program.Run("click SetMapMode");
		app.Root.readGPSData = false;
		// Map mode comes first, then sending replaces reading, so the next GPS mode stores the
		// device's own fix.
		app.Root.sendGPSData = true;
		App.OpenMenu();
		foreach (var line in new[] { "click SetGpsMode", "wait 1", "gps 2.3840 48.8880 90" }) Player.Program.Run(line);
		// The fix given by the gps command must appear among the server's locations for this
		// channel.
		Assert.True(app.Until(() => app.Server.Records("locations").Any(l => (string)l["channel_doi"] == channel && Math.Abs((double)l["longitude"] - 2.3840) < 1e-4 && Math.Abs((double)l["latitude"] - 48.8880) < 1e-4)));
	}
}

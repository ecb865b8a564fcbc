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
		var highlight = app.Server.Records("channels").Single(c => IxnoServer.WebServer.S(c, "_highlight") == "1");
		Assert.Equal((string)highlight["channel_doi"], CChannel.Instance.CurrentChannel.doi);
		Assert.Equal(System.Convert.ToSingle(highlight["channel_zoomlevel"]), Map.Instance.CurrentZoom);
		Assert.Equal(app.Server.BaseUrl + "/tiles/", UnityEngine.Object.FindObjectOfType<OSMTileLayer>().BaseURL);
		var published = app.Server.Records("geosounds").Where(g => (string)g["geosound_published"] == "1").Select(g => (string)g["geosound_doi"]).ToList();
		Assert.NotEmpty(published);
		Assert.All(published, doi => Assert.Contains(doi, Map.Instance.GeoMarkers.Keys));
		Assert.All(Map.Instance.GeoMarkers.Values, m => Assert.True(m.MarkerSoundReady, m.MarkerDoi + " sound not downloaded"));
	}

	// In GPS mode a device set to send its position stores it for the channel; one set to read follows the stored one.
	[Fact]
	public void TheLivePositionIsSentThenReadBack()
	{
		using var app = new App();
		Assert.True(app.Launched());
		app.Root.sendGPSData = true;
		foreach (var line in new[] { "click SetGpsMode", "wait 1", "gps 2.3840 48.8880 90" }) Player.Program.Run(line);
		var channel = CChannel.Instance.CurrentChannel.doi;
		bool stored(double lon, double lat) => app.Server.Records("locations").Any(l => (string)l["channel_doi"] == channel && Math.Abs((double)l["longitude"] - lon) < 1e-4 && Math.Abs((double)l["latitude"] - lat) < 1e-4);
		Assert.True(app.Until(() => stored(2.3840, 48.8880)));
		Player.Program.Run("click SetMapMode");
		app.Root.sendGPSData = false;
		app.Root.readGPSData = true;
		var location = app.Server.Records("locations").Single();
		(location["longitude"], location["latitude"]) = (2.3830, 48.8890);
		Player.Program.Run("click SetGpsMode");
		Assert.True(app.Until(() => Math.Abs(Map.Instance.CenterWGS84[0] - 2.3830) < 1e-4 && Math.Abs(Map.Instance.CenterWGS84[1] - 48.8890) < 1e-4));
	}
}

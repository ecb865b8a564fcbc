using System.Linq;
using IXNOTOR;
using UnitySlippyMap;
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
}

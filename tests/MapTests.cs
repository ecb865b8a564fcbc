using UnityEngine;
using UnitySlippyMap;
using Xunit;

public class MapTests
{
	static Map NewMap()
	{
		Engine.Reset();
		return Map.Instance;
	}

	[Fact]
	public void TheCentreIsKeptInBothProjections()
	{
		var map = NewMap();
		map.CenterWGS84 = new[] { 2.3855842, 48.8873776 };
		Assert.Equal(265562.018, map.CenterEPSG900913[0], 2);
		Assert.Equal(6255773.290, map.CenterEPSG900913[1], 2);
		map.CenterEPSG900913 = new[] { 0.0, 0.0 };
		Assert.Equal(0, map.CenterWGS84[0], 6);
		Assert.Equal(0, map.CenterWGS84[1], 6);
	}

	[Fact]
	public void ZoomStaysWithinItsBounds()
	{
		var map = NewMap();
		map.MaxZoom = 19;
		map.ZoomTo(25);
		Assert.Equal(19, map.CurrentZoom);
		map.Zoom(-30);
		Assert.Equal(map.MinZoom, map.CurrentZoom);
	}

	[Fact]
	public void MarkersAreAddedAndRemovedByDoi()
	{
		var map = NewMap();
		var a = map.CreateMarker<Marker>("doi-a", new[] { 2.38, 48.88 }, new GameObject("a"));
		map.CreateMarker<Marker>("doi-b", new[] { 2.39, 48.89 }, new GameObject("b"));
		Assert.Same(a, map.GeoMarkers["doi-a"]);
		map.RemoveMarker(a);
		Assert.Equal(new[] { "doi-b" }, map.GeoMarkers.Keys);
		map.LogicalRemoveAllMarker();
		map.RemoveAllMarkerDeleted();
		Assert.Empty(map.Markers);
		Assert.Empty(map.GeoMarkers);
	}

	[Fact]
	public void TheTileUrlNamesTheTileUnderTheCentre()
	{
		var map = NewMap();
		var layer = map.CreateLayer<OSMTileLayer>("OSM");
		layer.BaseURL = "http://127.0.0.1/tiles/";
		layer.TileImageExtension = ".png";
		layer.BaseToken = "?t=1";
		Assert.Equal("http://127.0.0.1/tiles/16/33202/22537.png?t=1", layer.TileURL(new[] { 2.3855842, 48.8873776 }, 16));
	}

	[Fact]
	public void DistancesAreInMetres()
	{
		Assert.Equal(343.6, GeoHelpers.ComputeDistance(48.8566, 2.3522, 51.5074, -0.1278) / 1000, 0);
	}
}

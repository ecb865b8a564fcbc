using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVENTS;
using IXNOTOR;
using UnityEngine;
using UnitySlippyMap;
using Xunit;
using static App;

// Jobs 61-71 of screens.md: sound courses, from the screens' buttons (the views' CButtons) through the app to the server replacement.
public class SoundCourseTests : IDisposable
{
	App app;
	public void Dispose() => app?.Dispose();

	static dfControl C(string name) => Player.Program.Control(name);
	static dfScrollPanel Rows(string name) => (dfScrollPanel)C(name);
	static string[] Labels(dfScrollPanel p, string label) => p.Controls.Select(r => r.Find<dfLabel>(label).Text).ToArray();
	Dictionary<string, object> Course(string doi) { lock (app.Server.Sync) return app.Server.Records("soundcourses").FirstOrDefault(c => (string)c["soundcourse_doi"] == doi); }
	string[] Links(string doi = "sc-quay")
	{
		lock (app.Server.Sync) return app.Server.Records("courselinks").Where(l => (string)l["soundcourse_doi"] == doi)
			.OrderBy(l => Convert.ToInt64(l["geosoundrank"])).Select(l => (string)l["geosound_doi"] + ":" + l["geosoundrank"]).ToArray();
	}

	/// <summary>The app launched, logged in through the login panel.</summary>
	void Start(string user = "demo")
	{
		app = new App();
		Assert.True(app.Launched());
		Assert.True(app.LogIn(user));
	}

	dfScrollPanel OpenList(int count = 1)
	{
		Raise(GameEventType.Open, "CGuiSoundCourseList");
		var rows = Rows("SoundCoursesScrollPanel");
		Assert.True(app.Until(() => rows.Controls.Count == count));
		return rows;
	}

	dfScrollPanel OpenQuay()
	{
		OpenList().Controls[0].Find("SoundCourseLabel").DoClick();
		var geos = Rows("GeoSoundsScrollPanel");
		Assert.True(app.Until(() => geos.Controls.Count == 2));
		return geos;
	}

	[Fact]
	public void TheListShowsThePublicCoursesOrMineInThePrivateChannel()
	{
		Start();
		lock (app.Server.Sync) app.Server.Records("soundcourses").Add(new Dictionary<string, object>(Course("sc-quay")) { ["soundcourse_doi"] = "sc-draft", ["soundcourse_title"] = "Draft", ["soundcourse_published"] = "0" });
		var rows = OpenList();
		Assert.Equal(new[] { "Along the quay" }, Labels(rows, "SoundCourseLabel"));
		Assert.True(rows.Controls[0].IsVisible);
		Assert.True(rows.Controls[0].Find("DeleteSoundCourse").enabled);
		Assert.False(C("CreateButton").enabled);
		IxnoTor.Instance.GetComponent<CGuiChannelSelector>().SetCurrentChanel(CChannel.PRIVATE);
		Assert.Equal(new[] { "Draft", "Along the quay" }, Labels(OpenList(2), "SoundCourseLabel"));
	}

	[Fact]
	public void ACoursePathIsDrawnOnTheMapFromItsFirstSound()
	{
		Start();
		OpenList().Controls[0].Find("FindLocation").DoClick();
		var markers = IxnoTor.Instance.GetComponent<CGuiSoundCourseList>();
		Assert.True(app.Until(() => markers.GeoMarkers?.Count == 2 && !C("SoundCourseListPanel").IsVisible));
		Assert.Equal(new[] { 2.3851, 48.8876 }, Map.Instance.CenterWGS84);
		Assert.Equal(new[] { "gs-canal", "gs-market" }, markers.GeoMarkers.OrderBy(kv => kv.Key).Select(kv => kv.Value.MarkerDoi));
		var first = markers.GeoMarkers[1].transform.Find("GEOSOUND(Clone)");
		Assert.True(app.Until(() => first.Find("CubeRank/Info").GetComponent<TextMesh>().text == "1"));
		Assert.True(first.Find("Cylinder(Clone)").localScale.y > 0);
	}

	[Fact]
	public void ASoundCourseChannelChosenInTheHeaderShowsItsRanksAndItsPath()
	{
		app = new App();
		Assert.True(app.Launched());
		Player.Program.Run("call CLayoutHeader ToggleChannelListPanel");
		Assert.True(app.Until(() => Rows("ChannelListPanel/ChannelScrollPanel").Controls.Count == 3));
		Rows("ChannelListPanel/ChannelScrollPanel").Controls.Single(r => r.Find("Title").Text == "Quay walk").DoClick();
		Assert.True(app.Until(() => CChannel.Instance.isSoundCourse && Map.Instance.GeoMarkers.Count == 2));
		// Drawn by the playing sound's update within seconds, not at the marker refresh 30 s later.
		Assert.True(app.Until(() => CDisplaySoundCourseMarker.SoundCourseDisplayed, 90));
		Assert.Equal(new[] { "gs-canal:1", "gs-market:2" }, CDisplaySoundCourseMarker.GeoMarkers.OrderBy(kv => kv.Key).Select(kv => kv.Value.marker.MarkerDoi + ":" + kv.Value.rankLabel.Text));
		var bar = Map.Instance.GeoMarkers["gs-canal"].transform.Find("GEOSOUND(Clone)/Cylinder(Clone)");
		Assert.True(bar.gameObject.activeSelf && bar.localScale.y > 0);
	}

	[Fact]
	public void OpeningACourseListsItsSoundsInOrder()
	{
		Start();
		var geos = OpenQuay();
		Assert.Equal("Along the quay", C("SoundCoursePanel/Bind_title").Text);
		Assert.Equal(new[] { "Canal water", "Market voices" }, Labels(geos, "GeoLabel"));
		Assert.True(C("SoundCoursePanel/AddButton").enabled && C("SoundCoursePanel/AddFromMapButton").enabled && C("SoundCoursePanel/EditNPSE").enabled);
	}

	[Fact]
	public void AProCreatesACourseAndItOpens()
	{
		Start("guide");
		OpenList();
		Assert.True(C("CreateButton").enabled);
		C("CreateButton").DoClick();
		Dictionary<string, object> made = null;
		Assert.True(app.Until(() => (made = app.Server.Records("soundcourses").FirstOrDefault(c => (string)c["userdoi"] == "u-guide")) != null && C("SoundCoursePanel").IsVisible));
		Assert.StartsWith("Nouveau parcours - ", (string)made["soundcourse_title"]);
		Assert.Equal(made["soundcourse_title"], C("SoundCoursePanel/Bind_title").Text);
		Assert.True(C("SoundCoursePanel/AddButton").enabled);
	}

	[Fact]
	public void TheOwnerEditsTheCourseText()
	{
		Start();
		OpenQuay();
		C("SoundCoursePanel/EditNPSE").DoClick();
		Assert.Equal("Along the quay", C("SoundCourseTDPanel/BindEdit_title").Text);
		C("SoundCourseTDPanel/BindEdit_title").DoTextChanged("Quay walk");
		C("SoundCourseTDPanel/BindEdit_description").DoTextChanged("Two sounds");
		C("SoundCourseTDPanel/UpdateButton").DoClick();
		Assert.True(app.Until(() => !C("SoundCourseTDPanel").IsVisible));
		Assert.Equal(("Quay walk", "Two sounds"), ((string)Course("sc-quay")["soundcourse_title"], (string)Course("sc-quay")["soundcourse_description"]));
		Assert.Equal("Quay walk", C("SoundCoursePanel/Bind_title").Text);
		C("SoundCoursePanel/CloseButton").DoClick();
		Assert.Equal("Quay walk", C("SoundCourseLabel").Text);
	}

	[Fact]
	public void AnEmptyTitleIsRefusedWithTheError()
	{
		Start();
		OpenQuay();
		C("SoundCoursePanel/EditNPSE").DoClick();
		C("SoundCourseTDPanel/BindEdit_title").DoTextChanged("");
		C("SoundCourseTDPanel/UpdateButton").DoClick();
		Assert.True(app.Until(() => C("ErrorPanel").IsVisible));
		Assert.True(C("SoundCourseTDPanel").IsVisible);
		Assert.Equal("Along the quay", Course("sc-quay")["soundcourse_title"]);
	}

	[Fact]
	public void APickedImageBecomesTheCoursePicture()
	{
		Start();
		OpenQuay();
		var png = Path.Combine(Engine.DataFolder, "pick.png");
		File.WriteAllBytes(png, IxnoServer.WebServer.BlankPng);
		C("SoundCoursePanel/UpdatePicture").DoClick();
		Assert.True(AndroidMediaBrowser.ImageBrowser.Pick(png));
		Assert.True(app.Until(() => (string)Course("sc-quay")["soundcourse_thumbpicture"] != ""));
		var url = (string)Course("sc-quay")["soundcourse_thumbpicture"];
		Assert.NotNull(app.Server.GetFile(url.Replace("{base}", "")));
		Assert.True(app.Until(() => ((dfWebSprite)C("SoundCoursePanel/Bind_picture")).URL == url.Replace("{base}", app.Server.BaseUrl)));
	}

	[Fact]
	public void ASoundPickedFromTheListIsAddedAtTheEnd()
	{
		Start();
		var geos = OpenQuay();
		C("SoundCoursePanel/AddButton").DoClick();
		var offered = Rows("GeoSoundSelectorPanel/GeoSoundsScrollPanel");
		Assert.True(app.Until(() => offered.Controls.Count > 0));
		Assert.Equal(new[] { "Lift bridge" }, Labels(offered, "GeoLabel"));
		offered.Controls[0].Find("GeoLabel").DoClick();
		Assert.True(app.Until(() => Links().Length == 3));
		C("GeoSoundSelectorPanel/CloseButton").DoClick();
		Assert.True(app.Until(() => geos.Controls.Count == 3));
		Assert.Equal(new[] { "gs-canal:1", "gs-market:2", "gs-bridge:3" }, Links());
		Assert.Equal(new[] { "Canal water", "Market voices", "Lift bridge" }, Labels(geos, "GeoLabel"));
	}

	[Fact]
	public void SoundsAreLinkedAndUnlinkedOnTheMap()
	{
		Start();
		var geos = OpenQuay();
		C("SoundCoursePanel/AddFromMapButton").DoClick();
		var course = IxnoTor.Instance.GetComponent<CGuiSoundCourse>();
		Assert.True(IxnoTor.Instance.SelectGeoSoundFromMapMode && course.EndSelectFromMapButton.enabled && !C("SoundCoursePanel").IsVisible);
		Assert.True(app.Until(() => Map.Instance.GeoMarkers.ContainsKey("gs-bridge")));
		var bridge = Map.Instance.GeoMarkers["gs-bridge"];
		Assert.True(app.Until(() => bridge.GetComponent<SphereCollider>().radius != 0.5f));
		Player.Program.Run(FormattableString.Invariant($"tap {bridge.CoordinatesWGS84[0]} {bridge.CoordinatesWGS84[1]}"));
		Assert.True(app.Until(() => course.GeoMarkers.Count == 3));
		var canal = Map.Instance.GeoMarkers["gs-canal"];
		course.UnLinkGeoSoundFromMap(canal.DataMonoGeoSound, canal);
		Assert.True(app.Until(() => Links().SequenceEqual(new[] { "gs-market:1", "gs-bridge:2" })));
		C("SelectGeoSoundFromMap").DoClick();
		Assert.True(app.Until(() => Labels(geos, "GeoLabel").SequenceEqual(new[] { "Market voices", "Lift bridge" })));
		Assert.False(IxnoTor.Instance.SelectGeoSoundFromMapMode);
	}

	[Fact]
	public void AnUnlinkedSoundLeavesTheCourseOnceConfirmed()
	{
		Start();
		var geos = OpenQuay();
		geos.Controls[0].Find("UnlinkGeoSound").DoClick();
		Assert.True(C("ConfirmationPanel").IsVisible);
		Raise(GameEventType.Validate, "CGuiConfirmation");
		Assert.True(app.Until(() => Links().Length == 1));
		Assert.Equal(new[] { "Market voices" }, Labels(geos, "GeoLabel"));
	}

	[Fact]
	public void ADraggedSoundKeepsItsNewPlaceWhenThePanelCloses()
	{
		Start();
		var geos = OpenQuay();
		geos.Controls[0].DoDrag(geos.Controls[1]);
		Assert.Equal(new[] { "Market voices", "Canal water" }, Labels(geos, "GeoLabel"));
		C("SoundCoursePanel/CloseButton").DoClick();
		Assert.True(app.Until(() => Links().SequenceEqual(new[] { "gs-market:1", "gs-canal:2" })));
	}

	[Fact]
	public void ACourseIsDeletedOnceConfirmed()
	{
		Start();
		var rows = OpenList();
		rows.Controls[0].Find("DeleteSoundCourse").DoClick();
		Raise(GameEventType.Validate, "CGuiConfirmation");
		Assert.True(app.Until(() => Course("sc-quay") == null && rows.Controls.Count == 0));
		Assert.Empty(Links());
	}

	[Fact]
	public void OnlyTheOwnerMayChangeACourse()
	{
		Start("guide");
		var geos = OpenQuay();
		Assert.False(C("SoundCoursePanel/AddButton").enabled || C("SoundCoursePanel/AddFromMapButton").enabled || C("SoundCoursePanel/EditNPSE").enabled || C("SoundCoursePanel/UpdatePicture").enabled);
		geos.Controls[0].DoDrag(geos.Controls[1]);
		C("SoundCoursePanel/CloseButton").DoClick();
		Assert.False(Rows("SoundCoursesScrollPanel").Controls[0].Find("DeleteSoundCourse").enabled);
		app.Until(() => false, 30);
		Assert.Equal(new[] { "gs-canal:1", "gs-market:2" }, Links());
	}
}

/*
 * Exercises sound courses from end to end: commands typed into the Player click, type, drag and
 * tap the views, and the results are read back from the controls, the map and the server
 * replacement's soundcourses and courselinks records. Start (or a test itself) puts a fresh App in
 * the field and Dispose releases it after the test. OpenQuay builds on OpenList, because a course
 * row can only be clicked once the list is open. Course and Links read the records under the
 * server's Sync lock, and Links renders each link as doi:rank sorted by numeric rank, so order
 * assertions compare stored ranks, not insertion order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXNOTOR;
using UnityEngine;
using UnitySlippyMap;
using Xunit;

// Sound courses, from the views' controls, as typed in the Player, through the app to the server replacement.
public class SoundCourseTests : IDisposable
{
	App app;
	/// <summary>
	/// The null check lets Dispose do nothing when a test fails before any app was created.
	/// </summary>
	public void Dispose() => app?.Dispose();

	static dfControl C(string name) => Player.Program.Control(name);
	static void Run(params string[] lines) { foreach (var l in lines) Player.Program.Run(l); }
	static dfScrollPanel Rows(string name) => (dfScrollPanel)C(name);
	static string[] Labels(dfScrollPanel p, string label) => p.Controls.Select(r => r.Find<dfLabel>(label).Text).ToArray();
	/// <summary>
	/// Returns null when no course carries the doi, which the deletion test uses to see the course
	/// gone.
	/// </summary>
	Dictionary<string, object> Course(string doi) { lock (app.Server.Sync) return app.Server.Records("soundcourses").FirstOrDefault(c => (string)c["soundcourse_doi"] == doi); }
	string[] Links(string doi = "sc-quay")
	{
		// Convert.ToInt64 sorts ranks as numbers, so rank 10 follows 9 instead of following 1 as a
		// string sort would put it.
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

	/// <summary>The list, opened by the navigation panel's PARCOURS button: the guide's empty course above demo's quay walk.</summary>
	dfScrollPanel OpenList()
	{
		Run("click SoundCourses");
		var rows = Rows("SoundCoursesScrollPanel");
		// Exactly two courses are expected: the guide's published one and demo's quay course.
		Assert.True(app.Until(() => rows.Controls.Count == 2));
		return rows;
	}

	dfScrollPanel OpenQuay()
	{
		OpenList();
		Run("click SoundCourseLabel@Along the quay");
		var geos = Rows("GeoSoundsScrollPanel");
		// The quay course is expected to have exactly two linked sounds.
		Assert.True(app.Until(() => geos.Controls.Count == 2));
		return geos;
	}

	// A finger on the marker once it is shown (its collider sized to its radius).
	void Tap(string doi)
	{
		// The marker must first appear in the map's dictionary before its position can be read.
		Assert.True(app.Until(() => Map.Instance.GeoMarkers.ContainsKey(doi)));
		var m = Map.Instance.GeoMarkers[doi];
		// 0.5 is Unity's default SphereCollider radius, so any other value shows the marker's
		// collider has been sized and a tap can hit it.
		Assert.True(app.Until(() => m.GetComponent<SphereCollider>().radius != 0.5f));
		// Invariant formatting keeps a dot as the decimal separator whatever the current culture.
		Run(FormattableString.Invariant($"tap {m.CoordinatesWGS84[0]} {m.CoordinatesWGS84[1]}"));
	}

	[Fact]
	public void TheListShowsThePublicCoursesOrMineInThePrivateChannel()
	{
		Start();
		// Copies the quay course as an unpublished draft with its own doi and title.
		lock (app.Server.Sync) app.Server.Records("soundcourses").Add(new Dictionary<string, object>(Course("sc-quay")) { ["soundcourse_doi"] = "sc-draft", ["soundcourse_title"] = "Draft", ["soundcourse_published"] = "0" });
		var rows = OpenList();
		// In the public channel only published courses are listed, so the draft is absent.
		Assert.Equal(new[] { "Market morning", "Along the quay" }, Labels(rows, "SoundCourseLabel"));
		Assert.False(C("DeleteSoundCourse@Market morning").enabled);
		// The delete button is enabled only on the demo user's own course.
		Assert.True(C("DeleteSoundCourse@Along the quay").enabled);
		// A Part user's create: the button is disabled and takes no click.
		Assert.False(C("CreateButton").enabled);
		// The click on the disabled button is followed by a wait; the course count stays 3 (two
		// seeded plus the draft) and no course panel opens.
		Run("click CreateButton", "wait 1");
		Assert.Equal(3, app.Server.Records("soundcourses").Count);
		Assert.False(C("SoundCoursePanel").IsVisible);
		Run("click SoundCourseListPanel/CloseButton");
		Assert.False(C("SoundCourseListPanel").IsVisible);
		// In the private channel the list shows the demo user's courses, including the unpublished
		// draft, in place of the public ones.
		Assert.True(app.ChooseChannel("Mes ressources", CChannel.PRIVATE));
		Run("click SoundCourses");
		Assert.True(app.Until(() => Labels(rows, "SoundCourseLabel").SequenceEqual(new[] { "Draft", "Along the quay" })));
	}

	[Fact]
	public void ACoursePathIsDrawnOnTheMapFromItsFirstSoundAndAnEmptyOneShowsNothing()
	{
		Start();
		OpenList();
		// The centre is copied first so the later comparison does not read the map's current
		// array.
		var centre = Map.Instance.CenterWGS84.ToArray();
		Run("click FindLocation@Market morning", "wait 1");
		Assert.True(C("SoundCourseListPanel").IsVisible);
		// Finding an empty course leaves the list open and the map centre unchanged.
		Assert.Equal(centre, Map.Instance.CenterWGS84);
		Run("click FindLocation@Along the quay");
		var markers = IxnoTor.Instance.GetComponent<CGuiSoundCourseList>();
		// The course's markers are kept on the list component and the list panel hides once they
		// are drawn.
		Assert.True(app.Until(() => markers.GeoMarkers?.Count == 2 && !C("SoundCourseListPanel").IsVisible));
		// The centre moves to the position of the course's first sound.
		Assert.Equal(new[] { 2.3851, 48.8876 }, Map.Instance.CenterWGS84);
		Assert.Equal(new[] { "gs-canal", "gs-market" }, markers.GeoMarkers.OrderBy(kv => kv.Key).Select(kv => kv.Value.MarkerDoi));
		// The entry under key 1 is the course's first sound.
		var first = markers.GeoMarkers[1].transform.Find("GEOSOUND(Clone)");
		Assert.True(app.Until(() => first.Find("CubeRank/Info").GetComponent<TextMesh>().text == "1"));
		// The path bar has a height above zero once drawn.
		Assert.True(first.Find("Cylinder(Clone)").localScale.y > 0);
	}

	[Fact]
	public void ASoundCourseChannelChosenInTheHeaderShowsItsRanksAndItsPath()
	{
		app = new App();
		Assert.True(app.Launched());
		// No login here: the channel is chosen from the header's channel list, which holds three
		// channels.
		Player.Program.Run("click ChannelTitle");
		Assert.True(app.Until(() => Rows("ChannelListPanel/ChannelScrollPanel").Controls.Count == 3));
		Rows("ChannelListPanel/ChannelScrollPanel").Controls.Single(r => r.Find("Title").Text == "Quay walk").DoClick();
		// The wait ends once the channel is flagged as a sound course and both of its sounds have
		// map markers.
		Assert.True(app.Until(() => CChannel.Instance.isSoundCourse && Map.Instance.GeoMarkers.Count == 2));
		// Drawn by the playing sound's update within seconds, not at the marker refresh 30 s later.
		Assert.True(app.Until(() => CDisplaySoundCourseMarker.SoundCourseDisplayed, 90));
		// Each marker's rank label matches its link's rank: canal first, market second.
		Assert.Equal(new[] { "gs-canal:1", "gs-market:2" }, CDisplaySoundCourseMarker.GeoMarkers.OrderBy(kv => kv.Key).Select(kv => kv.Value.marker.MarkerDoi + ":" + kv.Value.rankLabel.Text));
		var bar = Map.Instance.GeoMarkers["gs-canal"].transform.Find("GEOSOUND(Clone)/Cylinder(Clone)");
		// The bar under the first sound is active and has a height above zero.
		Assert.True(bar.gameObject.activeSelf && bar.localScale.y > 0);
	}

	[Fact]
	public void OpeningACourseListsItsSoundsInOrder()
	{
		Start();
		var geos = OpenQuay();
		Assert.Equal("Along the quay", C("SoundCoursePanel/Bind_title").Text);
		Assert.Equal(new[] { "Canal water", "Market voices" }, Labels(geos, "GeoLabel"));
		// The course owner gets the add, add-from-map and edit buttons enabled.
		Assert.True(C("SoundCoursePanel/AddButton").enabled && C("SoundCoursePanel/AddFromMapButton").enabled && C("SoundCoursePanel/EditNPSE").enabled);
	}

	[Fact]
	public void AProCreatesACourseAndItOpens()
	{
		Start("guide");
		OpenList();
		Assert.True(C("CreateButton").enabled);
		Run("click CreateButton");
		Dictionary<string, object> made = null;
		// The new course is identified as the guide's course other than the seeded one, and the
		// wait also requires its panel to be open.
		Assert.True(app.Until(() => (made = app.Server.Records("soundcourses").FirstOrDefault(c => (string)c["userdoi"] == "u-guide" && (string)c["soundcourse_doi"] != "sc-market")) != null && C("SoundCoursePanel").IsVisible));
		// The server gives the new course a default title with a fixed prefix.
		Assert.StartsWith("Nouveau parcours - ", (string)made["soundcourse_title"]);
		Assert.Equal(made["soundcourse_title"], C("SoundCoursePanel/Bind_title").Text);
		Assert.True(C("SoundCoursePanel/AddButton").enabled);
	}

	[Fact]
	public void TheOwnerEditsTheCourseText()
	{
		Start();
		OpenQuay();
		Run("click EditNPSE");
		Assert.Equal("Along the quay", C("SoundCourseTDPanel/BindEdit_title").Text);
		Run("type BindEdit_title Quay walk", "type BindEdit_description Two sounds", "click UpdateButton");
		Assert.True(app.Until(() => !C("SoundCourseTDPanel").IsVisible));
		// Both edited fields are stored on the server before the course panel title is checked.
		Assert.Equal(("Quay walk", "Two sounds"), ((string)Course("sc-quay")["soundcourse_title"], (string)Course("sc-quay")["soundcourse_description"]));
		Assert.Equal("Quay walk", C("SoundCoursePanel/Bind_title").Text);
		Run("click SoundCoursePanel/CloseButton");
		// After the course panel closes, the list row shows the new title.
		Assert.Equal("Quay walk", C("SoundCourseLabel@2").Text);
	}

	[Fact]
	public void AnEmptyTitleIsRefusedWithTheError()
	{
		Start();
		OpenQuay();
		// A type command with no text clears the title field before the update is attempted.
		Run("click EditNPSE", "type BindEdit_title", "click UpdateButton");
		Assert.True(app.Until(() => C("ErrorPanel").IsVisible));
		// The refused edit keeps the edit panel open and leaves the stored title untouched.
		Assert.True(C("SoundCourseTDPanel").IsVisible);
		Assert.Equal("Along the quay", Course("sc-quay")["soundcourse_title"]);
		Run("click SoundCourseTDPanel/CloseButton");
		Assert.False(C("SoundCourseTDPanel").IsVisible);
	}

	[Fact]
	public void APickedImageBecomesTheCoursePicture()
	{
		Start();
		OpenQuay();
		Run("click UpdatePicture", "pick image " + App.Picture("pick.png"));
		Assert.True(app.Until(() => (string)Course("sc-quay")["soundcourse_thumbpicture"] != ""));
		var url = (string)Course("sc-quay")["soundcourse_thumbpicture"];
		// The stored URL starts with a {base} placeholder; it is stripped to fetch the uploaded
		// file, whose corner colours show the picked image was stored.
		Assert.Equal("255,0,0 0,0,255", App.Corners(app.Server.GetFile(url.Replace("{base}", ""))));
		// The sprite's URL is the stored one with the placeholder replaced by the server's base
		// URL.
		Assert.True(app.Until(() => ((dfWebSprite)C("SoundCoursePanel/Bind_picture")).URL == url.Replace("{base}", app.Server.BaseUrl)));
	}

	[Fact]
	public void APickedFileThatIsNoImageIsRefused()
	{
		Start();
		OpenQuay();
		var txt = Path.Combine(Engine.DataFolder, "notes.txt");
		// A text file under the data folder serves as a file that is not an image.
		File.WriteAllText(txt, "not a picture");
		Run("click UpdatePicture", "pick image " + txt);
		Assert.True(app.Until(() => C("ErrorPanel").IsVisible));
		Assert.Equal("L'image n'est pas dans un format supporté", C("ErrorPanel/InformationMessageContent").Text);
		// The refused file leaves the course picture empty.
		Assert.Equal("", Course("sc-quay")["soundcourse_thumbpicture"]);
	}

	[Fact]
	public void SoundsPickedFromTheListAreAddedAtTheEnd()
	{
		Start();
		// Clones the bridge sound under a new doi and title, so the demo user owns one more sound
		// the selector can offer.
		lock (app.Server.Sync) app.Server.Records("geosounds").Add(new Dictionary<string, object>(app.Server.Records("geosounds").Single(g => (string)g["geosound_doi"] == "gs-bridge"))
			{ ["geosound_doi"] = "gs-lock", ["geosound_title"] = "Canal lock", ["geosound_creationdate"] = "2024-05-07 12:00:00" });
		var geos = OpenQuay();
		Run("click AddButton");
		var offered = Rows("GeoSoundSelectorPanel/GeoSoundsScrollPanel");
		Assert.True(app.Until(() => offered.Controls.Count == 2));
		// Only my sounds not in the course yet: neither Canal water (linked) nor Market voices (the guide's).
		Assert.Equal(new[] { "Canal lock", "Lift bridge" }, Labels(offered, "GeoLabel"));
		Run("click GeoLabel@Lift bridge");
		// Each pick creates its link on the server at once, raising the count from 2 to 3, then to
		// 4.
		Assert.True(app.Until(() => Links().Length == 3));
		Run("click GeoLabel@Canal lock");
		Assert.True(app.Until(() => Links().Length == 4));
		Run("click GeoSoundSelectorPanel/CloseButton");
		Assert.True(app.Until(() => geos.Controls.Count == 4));
		// New links are appended after the existing ones, with ranks in click order.
		Assert.Equal(new[] { "gs-canal:1", "gs-market:2", "gs-bridge:3", "gs-lock:4" }, Links());
		Assert.Equal(new[] { "Canal water", "Market voices", "Lift bridge", "Canal lock" }, Labels(geos, "GeoLabel"));
	}

	[Fact]
	public void SoundsAreLinkedAndUnlinkedOnTheMap()
	{
		Start();
		var geos = OpenQuay();
		Run("click AddFromMapButton");
		var course = IxnoTor.Instance.GetComponent<CGuiSoundCourse>();
		// Add-from-map switches the app into map selection mode, shows the end button and hides
		// the course panel.
		Assert.True(IxnoTor.Instance.SelectGeoSoundFromMapMode && course.EndSelectFromMapButton.enabled && !C("SoundCoursePanel").IsVisible);
		Tap("gs-bridge");
		// Tapping an unlinked sound links it, giving the course a third marker.
		Assert.True(app.Until(() => course.GeoMarkers.Count == 3));
		// A linked sound is not linked twice: its tap shows the info marker, whose Delete unlinks it.
		Tap("gs-canal");
		Assert.Equal("Canal water", C("GeoSoundInfoMarker/Title").Text);
		Assert.Equal(3, Links().Length);
		Run("click GeoSoundInfoMarker/Delete");
		// Unlinking the first sound ranks the remaining links again from 1: market becomes 1 and
		// bridge 2.
		Assert.True(app.Until(() => Links().SequenceEqual(new[] { "gs-market:1", "gs-bridge:2" })));
		Run("click SelectGeoSoundFromMap");
		// Ending selection mode shows the course panel's list again with the updated order.
		Assert.True(app.Until(() => Labels(geos, "GeoLabel").SequenceEqual(new[] { "Market voices", "Lift bridge" })));
		Assert.False(IxnoTor.Instance.SelectGeoSoundFromMapMode);
	}

	[Fact]
	public void AnUnlinkedSoundLeavesTheCourseOnceConfirmed()
	{
		Start();
		var geos = OpenQuay();
		Run("click UnlinkGeoSound@Canal water");
		// The unlink click only raises the confirmation; the link is removed after validation.
		Assert.True(C("ConfirmationPanel").IsVisible);
		Run("click ValidateButton");
		Assert.True(app.Until(() => Links().Length == 1));
		Assert.Equal(new[] { "Market voices" }, Labels(geos, "GeoLabel"));
	}

	[Fact]
	public void ADraggedSoundKeepsItsNewPlaceWhenThePanelCloses()
	{
		Start();
		var geos = OpenQuay();
		Run("drag SoundCourseGeoSoundRow@1 to SoundCourseGeoSoundRow@2");
		// Dragging reorders the rows locally; the stored ranks stay unchanged until the panel
		// closes.
		Assert.Equal(new[] { "Market voices", "Canal water" }, Labels(geos, "GeoLabel"));
		Run("click SoundCoursePanel/CloseButton");
		// Closing the panel stores the new order as ranks 1 and 2.
		Assert.True(app.Until(() => Links().SequenceEqual(new[] { "gs-market:1", "gs-canal:2" })));
	}

	[Fact]
	public void ACourseRowTicksAFavouriteOpensItsSoundAndFindsItOnTheMap()
	{
		Start();
		OpenQuay();
		Run("check FavoritesCheckbox@Market voices true");
		// Ticking the row's checkbox adds a favourite record for the demo user and the market
		// sound.
		Assert.True(app.Until(() => app.Server.Records("favorites").Any(f => (string)f["userdoi"] == "u-demo" && (string)f["geosound_doi"] == "gs-market")));
		Run("click GeoLabel@Canal water");
		Assert.True(app.Until(() => C("GeoSoundPanel").IsVisible && C("GeoSoundPanel/Container/Bind_title").Text == "Canal water"));
		Run("click FindLocation@Market voices");
		// FindLocation centres the map on the sound's position.
		Assert.Equal(new[] { 2.3862, 48.8869 }, Map.Instance.CenterWGS84);
		// FindLocation also closes both course panels.
		Assert.False(C("SoundCoursePanel").IsVisible || C("SoundCourseListPanel").IsVisible);
	}

	[Fact]
	public void ASoundFoundFromTheDashboardsCourseLeavesTheDashboardToTheBackKey()
	{
		Start();
		Run("click Resources");
		// The dashboard lists one course, the demo user's own.
		Assert.True(app.Until(() => Rows("SoundCoursesScrollPanel").Controls.Count == 1));
		Run("click SoundCourseLabel@Along the quay");
		Assert.True(app.Until(() => Rows("SoundCoursePanel/GeoSoundsScrollPanel").Controls.Count == 2));
		Run("click FindLocation@Market voices", "back", "wait 0.5");
		// After FindLocation the back key neither reopens the dashboard nor raises a confirmation.
		Assert.False(C("UserResourcesPanel").IsVisible || C("ConfirmationPanel").IsVisible);
	}

	[Fact]
	public void ACourseIsDeletedOnceConfirmedByItsOwnerOnly()
	{
		Start();
		var rows = OpenList();
		Run("click DeleteSoundCourse@Market morning");
		// Deleting another user's course raises no confirmation.
		Assert.False(C("ConfirmationPanel").IsVisible);
		Run("click DeleteSoundCourse@Along the quay", "click ValidateButton");
		Assert.True(app.Until(() => Course("sc-quay") == null && rows.Controls.Count == 1));
		// Deleting the course also removes all of its links.
		Assert.Empty(Links());
		Assert.NotNull(Course("sc-market"));
	}

	[Fact]
	public void OnlyTheOwnerMayChangeACourse()
	{
		Start("guide");
		var geos = OpenQuay();
		// A non-owner gets every editing control of the course disabled.
		Assert.False(C("SoundCoursePanel/AddButton").enabled || C("SoundCoursePanel/AddFromMapButton").enabled || C("SoundCoursePanel/EditNPSE").enabled || C("SoundCoursePanel/UpdatePicture").enabled);
		Run("drag SoundCourseGeoSoundRow@1 to SoundCourseGeoSoundRow@2", "click SoundCoursePanel/CloseButton");
		// The delete button on this course is disabled for the guide.
		Assert.False(C("DeleteSoundCourse@Along the quay").enabled);
		// The condition never holds, so this waits the full limit, giving any delayed save from
		// the drag and close time to reach the server.
		app.Until(() => false, 30);
		// The links keep their original ranks because a non-owner's drag is not stored.
		Assert.Equal(new[] { "gs-canal:1", "gs-market:2" }, Links());
	}
}

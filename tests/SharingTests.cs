using System.Collections.Generic;
using System.Linq;
using EVENTS;
using IXNOTOR;
using Xunit;
using static App;
using E = EVENTS.GameEventType;

// Jobs on sharing, contacts, history, favourites and my resources, by the logged-in demo user.
public class SharingTests
{
	static dfPanel Panel<T>() where T : CGuiDialog => IxnoTor.Instance.GetComponent<T>().goPanel.GetComponent<dfPanel>();
	static dfScrollPanel List<T>(string name) where T : CGuiDialog => Panel<T>().Find<dfScrollPanel>(name);
	static string[] Labels(dfScrollPanel list, string label) => list.Controls.Select(r => r.Find(label).Text).ToArray();
	static List<Dictionary<string, object>> Mine(App app, string kind) => app.Server.Records(kind).Where(r => (string)r["userdoi"] == "u-demo").ToList();

	static App LoggedIn()
	{
		var app = new App();
		Assert.True(app.Launched());
		Assert.True(app.LogIn("demo") && app.Until(() => !Panel<CGuiUser>().gameObject.activeSelf));
		return app;
	}

	[Fact]
	public void SharingWithAContactAndAnAddressStoresBothAndPublishesTheSoundAnEmptyListIsRefused()
	{
		using var app = LoggedIn();
		Raise(E.Open, "CGuiUserResources");
		var mine = List<CGuiUserResources>("GeoSoundsScrollPanel");
		Assert.True(app.Until(() => Labels(mine, "GeoLabel").Contains("Lift bridge")));
		Raise(E.OpenGeoSoundPanel, "CGuiUserResources", mine.Controls.Single(r => r.Find("GeoLabel").Text == "Lift bridge").Find("GeoLabel"));
		Raise(E.Open, "CGuiShareGeoSound");
		var share = Panel<CGuiShareGeoSound>();
		share.Find("SelectButton").DoClick();
		var picks = List<CGuiUserContactSelector>("ContactsScrollPanel");
		Assert.True(app.Until(() => picks.Controls.Count == 1));
		Raise(E.SelectContact, "CGuiUserContactSelector", picks.Controls[0].Find("ContactLabel"));
		Raise(E.Close, "CGuiUserContactSelector");
		Assert.Equal(new[] { "GUIDE Anna" }, Labels(share.Find<dfScrollPanel>("ContactsScrollPanel"), "ContactLabel"));
		share.Find("UserEmailTextbox").DoTextChanged("friend@example.org");
		share.Find("ShareButton").DoClick();
		Assert.True(app.Until(() => !share.gameObject.activeSelf));
		var shares = app.Server.Records("shares").Where(s => (string)s["geosound_doi"] == "gs-bridge").Select(s => ((string)s["touserdoi"], (string)s["toemail"], (string)s["pending"]));
		Assert.Equal(new[] { ("u-guide", "", "0"), ("", "friend@example.org", "1") }, shares);
		Assert.True(app.Until(() => (string)app.Server.Records("geosounds").Single(g => (string)g["geosound_doi"] == "gs-bridge")["geosound_published"] == "1"));

		Raise(E.Open, "CGuiShareGeoSound");
		share.Find("UserEmailTextbox").DoTextChanged("");
		Assert.True(app.Until(() => share.Find<dfScrollPanel>("ContactsScrollPanel").Controls.Count == 0));
		share.Find("ShareButton").DoClick();
		Assert.True(app.Until(() => Panel<CGuiError>().gameObject.activeSelf));
		Assert.True(share.gameObject.activeSelf);
		Assert.Equal(3, app.Server.Records("shares").Count);
	}

	[Fact]
	public void ASoundSharedWithMeIsListedAcceptedAndItsSharerShown()
	{
		using var app = LoggedIn();
		Raise(E.Open, "CGuiSharedGeoSound");
		var list = List<CGuiSharedGeoSound>("GeoSoundsScrollPanel");
		Assert.True(app.Until(() => list.Controls.Count == 1));
		var row = list.Controls[0];
		var accept = row.Find("AddUserContactButton");
		Assert.Equal(("Market voices", true), (row.Find("GeoLabel").Text, accept.enabled));
		accept.DoClick();
		Assert.False(accept.enabled);
		Assert.True(app.Until(() => (string)app.Server.Records("shares").Single()["pending"] == "0"));

		Raise(E.OpenContactPanel, "CGuiSharedGeoSound", row.Find("GeoLabel"));
		var card = Panel<CGuiUserContact>();
		Assert.True(app.Until(() => card.gameObject.activeSelf));
		Assert.Equal(("Guide", "Canal sounds"), (card.Find("Bind_lastname").Text, card.Find("Bind_company").Text));
	}

	[Fact]
	public void MyContactsAreListedOneIsViewedThenDeletedAfterConfirmation()
	{
		using var app = LoggedIn();
		Raise(E.Open, "CGuiUserContactList");
		var list = List<CGuiUserContactList>("ContactsScrollPanel");
		Assert.True(app.Until(() => list.Controls.Count > 0));
		Assert.Equal(new[] { "GUIDE Anna" }, Labels(list, "ContactLabel"));

		Raise(E.OpenContactPanel, "CGuiUserContactList", list.Controls[0].Find("ContactLabel"));
		var card = Panel<CGuiUserContact>();
		Assert.Equal(("Anna", "guide@example.org", true), (card.Find("Bind_firstname").Text, card.Find("Bind_email").Text, card.Find("Bind_company").enabled));
		Raise(E.Close, "CGuiUserContact");

		Raise(E.DeleteContact, "CGuiUserContactList", list.Controls[0].Find("ContactLabel"));
		Assert.True(Panel<CGuiConfirmation>().gameObject.activeSelf);
		Raise(E.Validate, "CGuiConfirmation");
		Assert.Empty(list.Controls);
		Assert.True(app.Until(() => Mine(app, "contacts").Count == 0));
	}

	[Fact]
	public void MyHistoryIsBrowsedOneEntryDeletedThenCleared()
	{
		using var app = LoggedIn();
		CUserHistory.Instance.createUserHistoryViewed("gs-canal", j => { });
		Assert.True(app.Until(() => Mine(app, "history").Count == 1));
		CUserHistory.Instance.createUserHistoryViewed("gs-market", j => { });
		Assert.True(app.Until(() => Mine(app, "history").Count == 2));
		Raise(E.Open, "CGuiUserHistoryList");
		var list = List<CGuiUserHistoryList>("HistoryScrollPanel");
		Assert.True(app.Until(() => list.Controls.Count == 2));
		Assert.All(Labels(list, "GeoLabel"), l => Assert.Matches(@"^\d{4}-\d\d-\d\d .* - (Canal water|Market voices)$", l));

		Raise(E.DeleteHistory, "CGuiUserHistoryList", list.Controls.Single(r => r.Find("GeoLabel").Text.EndsWith("Canal water")).Find("GeoLabel"));
		Assert.Single(list.Controls);
		Assert.True(app.Until(() => Mine(app, "history").Select(h => (string)h["geosound_doi"]).SequenceEqual(new[] { "gs-market" })));
		Panel<CGuiUserHistoryList>().Find("ClearButton").DoClick();
		Assert.True(app.Until(() => Mine(app, "history").Count == 0 && list.Controls.Count == 0));
	}

	[Fact]
	public void AFavouriteIsListedThenRemoved()
	{
		using var app = LoggedIn();
		CUserFavorites.Instance.createUserFavorites("gs-market", j => { });
		Assert.True(app.Until(() => Mine(app, "favorites").Count == 1));
		Raise(E.Open, "CGuiUserFavoritesList");
		var list = List<CGuiUserFavoritesList>("FavoritesScrollPanel");
		Assert.True(app.Until(() => list.Controls.Count == 1));
		Assert.Equal(("Market voices", "Anna Guide"), (list.Controls[0].Find("GeoLabel").Text, list.Controls[0].Find("GeoAuthor").Text));
		Raise(E.DeleteFavorites, "CGuiUserFavoritesList", list.Controls[0].Find("GeoLabel"));
		Assert.Empty(list.Controls);
		Assert.True(app.Until(() => Mine(app, "favorites").Count == 0));
		Assert.False(Panel<CGuiError>().gameObject.activeSelf);
	}

	[Fact]
	public void MyResourcesDashboardFillsItsFiveLists()
	{
		using var app = LoggedIn();
		CUserFavorites.Instance.createUserFavorites("gs-market", j => { });
		CUserHistory.Instance.createUserHistoryViewed("gs-canal", j => { });
		Assert.True(app.Until(() => Mine(app, "favorites").Count == 1 && Mine(app, "history").Count == 1));
		Raise(E.Open, "CGuiUserResources");
		dfScrollPanel L(string name) => List<CGuiUserResources>(name);
		Assert.True(app.Until(() => new[] { "GeoSounds", "Favorites", "History", "Contacts", "SoundCourses" }.All(n => L(n + "ScrollPanel").Controls.Count > 0)));
		Assert.Equal(new[] { "Canal water", "Lift bridge" }, Labels(L("GeoSoundsScrollPanel"), "GeoLabel").OrderBy(t => t));
		Assert.Equal(new[] { "Market voices" }, Labels(L("FavoritesScrollPanel"), "GeoLabel"));
		Assert.EndsWith(" - Canal water", Labels(L("HistoryScrollPanel"), "GeoLabel").Single());
		Assert.Equal(new[] { "GUIDE Anna" }, Labels(L("ContactsScrollPanel"), "ContactLabel"));
		Assert.Equal(new[] { "Along the quay" }, Labels(L("SoundCoursesScrollPanel"), "SoundCourseLabel"));
	}
}

/*
 * Drives the demo user through sharing, contacts, history, favourites and the resources dashboard
 * by feeding command lines to the Player, then checks both the controls and the server
 * replacement's records. Each test builds a fresh App, logs in through LoggedIn (one test
 * deliberately doesn't), may seed records under the server's Sync lock, and opens a list with
 * OpenList or a helper. Every server-backed outcome is polled with Until because replies arrive
 * after the click returns, while purely local list changes are asserted at once.
 */
using System.Collections.Generic;
using System.Linq;
using IXNOTOR;
using Xunit;
using Rec = System.Collections.Generic.Dictionary<string, object>;

// Sharing, contacts, history, favourites and my resources, by the demo user through the views' controls.
public class SharingTests
{
	/// <summary>
	/// Lines run one after another in the order given, so a sequence such as a click followed by a
	/// check acts as consecutive user steps within one call.
	/// </summary>
	static void Run(params string[] lines) { foreach (var l in lines) Player.Program.Run(l); }
	/// <summary>
	/// Paths are passed to the Player exactly as the tests write them, either a panel/child path or
	/// a child@text form.
	/// </summary>
	static dfControl C(string name) => Player.Program.Control(name);
	/// <summary>
	/// activeInHierarchy makes a control count as hidden when any parent is inactive, not only when
	/// its own GameObject is.
	/// </summary>
	static bool Shown(string panel) => C(panel).gameObject.activeInHierarchy;
	static dfScrollPanel List(string path) => (dfScrollPanel)C(path);
	/// <summary>
	/// Yields one string per row in the list's current row order, read from the child with the
	/// given name; several asserts compare sequences, so row order matters.
	/// </summary>
	static string[] Labels(dfScrollPanel list, string label) => list.Controls.Select(r => r.Find(label).Text).ToArray();
	/// <summary>
	/// Keeps only the given user's rows (the demo user by default) and copies them to a list inside
	/// the lock, so the caller can count or enumerate them after the lock is released.
	/// </summary>
	static List<Rec> Records(App app, string kind, string user = "u-demo") { lock (app.Server.Sync) return app.Server.Records(kind).Where(r => (string)r["userdoi"] == user).ToList(); }
	/// <summary>
	/// Unlike Records, this is not filtered by user: it snapshots every share row.
	/// </summary>
	static List<Rec> Shares(App app) { lock (app.Server.Sync) return app.Server.Records("shares").ToList(); }
	/// <summary>
	/// The expected text comes from the resource table for the error key, so the check follows
	/// whatever message that key maps to; the wait limit is 300 in Until's own unit.
	/// </summary>
	static bool ErrorShown(App app, string error) => app.Until(() => Shown("ErrorPanel") && C("ErrorPanel/InformationMessageContent").Text == CTextResources.Instance.getError(error), 300);

	static App LoggedIn()
	{
		var app = new App();
		Assert.True(app.Launched());
		// A true LogIn is not enough on its own; the wait for the login panel to leave the
		// hierarchy keeps later clicks from landing while it still covers the views.
		Assert.True(app.LogIn("demo") && app.Until(() => !Shown("LoginPanel")));
		return app;
	}

	/// <summary>A second contact of demo: the guide's colleague, as an accepted share would leave it.</summary>
	static void SecondContact(App app)
	{
		// Both records are needed: the users row supplies the names the lists display and the
		// contacts row links that user to the demo user.
		lock (app.Server.Sync)
		{
			// The empty company and the Part user type make this contact a non-professional, which
			// the contact-card test relies on to see the company field disabled.
			app.Server.Records("users").Add(new Rec { ["userdoi"] = "u-neo", ["firstname"] = "Neo", ["lastname"] = "Walker", ["email"] = "neo@example.org", ["company"] = "", ["information"] = "",
				["avatarfilename"] = "", ["thumbavatarfilename"] = "", ["userType"] = "Part" });
			app.Server.Records("contacts").Add(new Rec { ["userdoi"] = "u-demo", ["linkeduserdoi"] = "u-neo" });
		}
	}

	/// <summary>Two favourites and two history entries of demo: each sound opened from the channel's list (a view), then its favourite ticked in the list.</summary>
	static void FavouritesAndHistory(App app)
	{
		App.OpenMenu();
		Run("click GeoSounds");
		// The channel list is expected to hold exactly three sounds before any row is clicked.
		Assert.True(app.Until(() => List("GeoSoundsScrollPanel").Controls.Count == 3));
		// The counts are cumulative: after the first sound one history record and one favourite
		// exist, after the second two of each.
		foreach (var (title, count) in new[] { ("Canal water", 1), ("Market voices", 2) })
		{
			Run("click GeoLabel@" + title);
			// Opening a sound's sheet writes a history record, so the wait pairs the panel with
			// the record count for this step.
			Assert.True(app.Until(() => Shown("GeoSoundPanel") && Records(app, "history").Count == count));
			// The sheet is closed first so that the list row carrying the favourite checkbox can
			// be ticked.
			Run("click GeoSoundPanel/Container/CloseButton", "check FavoritesCheckbox@" + title + " true");
			Assert.True(app.Until(() => Records(app, "favorites").Count == count));
		}
		Run("click GeoSoundListPanel/CloseButton");
		Assert.True(app.Until(() => !Shown("GeoSoundListPanel")));
	}

	/// <summary>The share dialog of Lift bridge, opened from its sheet, which the dashboard opens.</summary>
	static dfScrollPanel OpenShareDialog(App app)
	{
		Run("click Resources");
		// The dashboard loads its own-sounds list asynchronously; the row to click only exists
		// once the title appears.
		Assert.True(app.Until(() => Labels(List("UserResourcesPanel/GeoSoundsScrollPanel"), "GeoLabel").Contains("Lift bridge")));
		Run("click GeoLabel@Lift bridge");
		// The share button turns usable only after the sheet has loaded, so clicking earlier would
		// have no effect.
		Assert.True(app.Until(() => C("ShareGeoSoundButton").IsUsable));
		Run("click ShareGeoSoundButton", "click SelectButton");
		// The selector is expected to offer exactly one contact, the demo user's only seeded
		// contact.
		Assert.True(app.Until(() => List("UserContactSelectorPanel/ContactsScrollPanel").Controls.Count == 1));
		Run("click ContactSelectorRow/ContactLabel@GUIDE Anna", "click UserContactSelectorPanel/CloseButton");
		// Closing the selector is checked at once, with no wait, because it involves no server
		// reply.
		Assert.False(Shown("UserContactSelectorPanel"));
		// The returned panel holds the contacts picked for this share, not the selector's rows.
		return List("ShareGeoSoundPanel/ContactsScrollPanel");
	}

	static dfScrollPanel OpenList(App app, string button, string list, int count)
	{
		Run("click " + button);
		// The panel is fetched once and the same object is returned, so later asserts see the rows
		// it gains or loses after refreshes.
		var rows = List(list);
		Assert.True(app.Until(() => rows.Controls.Count == count));
		return rows;
	}

	[Fact]
	public void SharingWithAPickedContactAndAnAddressStoresBothAndPublishesTheSound()
	{
		using var app = LoggedIn();
		var picked = OpenShareDialog(app);
		Assert.Equal(new[] { "GUIDE Anna" }, Labels(picked, "ContactLabel"));
		// Removing a picked contact only empties the dialog's list; it is asserted without
		// waiting.
		Run("click ShareContactRow/DeleteContact@GUIDE Anna");
		Assert.Empty(picked.Controls);
		Run("click SelectButton", "click ContactSelectorRow/ContactLabel@GUIDE Anna", "click UserContactSelectorPanel/CloseButton");
		Assert.Equal(new[] { "GUIDE Anna" }, Labels(picked, "ContactLabel"));
		Run("type UserEmailTextbox friend@example.org", "click ShareButton");
		Assert.True(app.Until(() => !Shown("ShareGeoSoundPanel")));
		// Each share of the bridge sound is reduced to (recipient user, recipient address, pending
		// flag) in stored order.
		var shares = Shares(app).Where(s => (string)s["geosound_doi"] == "gs-bridge").Select(s => ((string)s["touserdoi"], (string)s["toemail"], (string)s["pending"]));
		// A picked contact is stored with an empty address and pending "0", a typed address with
		// an empty user and pending "1"; the contact's share is expected first.
		Assert.Equal(new[] { ("u-guide", "", "0"), ("", "friend@example.org", "1") }, shares);
		// Sharing also sets the sound's published flag to "1" on the server.
		Assert.True(app.Until(() => (string)Records(app, "geosounds").Single(g => (string)g["geosound_doi"] == "gs-bridge")["geosound_published"] == "1"));
	}

	[Fact]
	public void SharedSoundsListTheOneSharedWithMeAndTheOneIShared()
	{
		using var app = LoggedIn();
		// Adds an outgoing share from demo on top of the seeded incoming one, so the shared list
		// holds two rows.
		lock (app.Server.Sync) app.Server.Records("shares").Add(new Rec { ["geosound_doi"] = "gs-canal", ["fromuserdoi"] = "u-demo", ["touserdoi"] = "u-guide", ["toemail"] = "", ["pending"] = "0" });
		var rows = OpenList(app, "SharedGeoSounds", "SharedGeoSoundPanel/GeoSoundsScrollPanel", 2);
		// On the first page, PreviousPage stays disabled after a click instead of moving to an
		// earlier page.
		Run("click PreviousPage");
		Assert.False(C("PreviousPage").IsUsable);
		Assert.Equal(new[] { "Canal water", "Market voices" }, Labels(rows, "GeoLabel"));
		// The first row, which demo shared, shows the recipient's name with SharedWith enabled;
		// the second row, shared with demo, has SharedWith disabled.
		Assert.Equal(("Anna Guide", true, false), (rows.Controls[0].Find("SharedWithLabel").Text, rows.Controls[0].Find("SharedWith").enabled, rows.Controls[1].Find("SharedWith").enabled));
		// The add-contact button is enabled only on the row shared with demo, where the sharer can
		// be accepted.
		Assert.Equal(new[] { false, true }, rows.Controls.Select(r => r.Find("AddUserContactButton").enabled));
		Run("click SharedGeoSoundPanel/CloseButton");
		Assert.True(app.Until(() => !Shown("SharedGeoSoundPanel")));
	}

	[Fact]
	public void ASoundSharedWithMeIsAccepted()
	{
		using var app = LoggedIn();
		OpenList(app, "SharedGeoSounds", "SharedGeoSoundPanel/GeoSoundsScrollPanel", 1);
		Run("click AddUserContactButton@Market voices");
		// The button is disabled locally right after the click, before the server has answered.
		Assert.False(C("AddUserContactButton@Market voices").enabled);
		// Acceptance clears the pending flag of the single share row.
		Assert.True(app.Until(() => (string)Shares(app).Single()["pending"] == "0"));
		Assert.False(Shown("ErrorPanel"));
	}

	[Fact]
	public void TheSharerOfASoundIsShown()
	{
		using var app = LoggedIn();
		OpenList(app, "SharedGeoSounds", "SharedGeoSoundPanel/GeoSoundsScrollPanel", 1);
		Run("click ContactButton@Market voices");
		Assert.True(app.Until(() => Shown("UserContactPanel")));
		// The card shows the sharer's last name and company, so the sharer is a professional.
		Assert.Equal(("Guide", "Canal sounds"), (C("UserContactPanel/Bind_lastname").Text, C("UserContactPanel/Bind_company").Text));
	}

	[Fact]
	public void MyTwoContactsAreListed()
	{
		using var app = LoggedIn();
		SecondContact(app);
		var rows = OpenList(app, "Contacts", "UserContactListPanel/ContactsScrollPanel", 2);
		// Rows show the last name upper-cased before the first name.
		Assert.Equal(new[] { "GUIDE Anna", "WALKER Neo" }, Labels(rows, "ContactLabel"));
		Run("click UserContactListPanel/CloseButton");
		Assert.True(app.Until(() => !Shown("UserContactListPanel")));
	}

	[Fact]
	public void AContactCardShowsTheCompanyOnlyForAProfessional()
	{
		using var app = LoggedIn();
		SecondContact(app);
		OpenList(app, "Contacts", "UserContactListPanel/ContactsScrollPanel", 2);
		Run("click ContactRow/ContactLabel@GUIDE Anna");
		Assert.Equal(("Anna", "guide@example.org", true), (C("UserContactPanel/Bind_firstname").Text, C("UserContactPanel/Bind_email").Text, C("UserContactPanel/Bind_company").enabled));
		// Calling OpenUserContactPanel with no row chosen shows the logged-in user's own card.
		Run("click UserContactPanel/CloseButton", "call CGuiUserContact OpenUserContactPanel");
		// The demo user's own card keeps the company disabled.
		Assert.Equal(("Demo", false), (C("UserContactPanel/Bind_firstname").Text, C("UserContactPanel/Bind_company").enabled));
		Run("click UserContactPanel/CloseButton");
		Assert.True(app.Until(() => !Shown("UserContactPanel")));
		Run("click ContactRow/ContactLabel@WALKER Neo");
		Assert.Equal(("Neo", false), (C("UserContactPanel/Bind_firstname").Text, C("UserContactPanel/Bind_company").enabled));
	}

	[Fact]
	public void ContactAndHistoryPagesGoBackNoFurtherThanTheFirst()
	{
		using var app = LoggedIn();
		// Seeds 30 extra contacts and 30 history rows under one lock, so the app cannot read them
		// half-written.
		lock (app.Server.Sync) for (int i = 0; i < 30; i++)
		{
			app.Server.Records("users").Add(new Rec { ["userdoi"] = "u-" + i, ["firstname"] = "Ann", ["lastname"] = "Walker" + i, ["email"] = i + "@example.org", ["userType"] = "Part" });
			app.Server.Records("contacts").Add(new Rec { ["userdoi"] = "u-demo", ["linkeduserdoi"] = "u-" + i });
			app.Server.Records("history").Add(new Rec { ["history_doi"] = "h-" + i, ["userdoi"] = "u-demo", ["geosound_doi"] = "gs-canal", ["_wlDoi"] = "", ["history_creationdate"] = "2026-01-01" });
		}
		// Contacts: 30 seeded plus the guide make 31, so pages hold 30 then 1; history: 30 rows in
		// pages of 20 give 20 then 10.
		foreach (var (button, panel, first, second) in new[] { ("Contacts", "UserContactListPanel", 30, 1), ("History", "UserHistoryListPanel", 20, 10) })
		{
			var rows = OpenList(app, button, panel + "/" + button + "ScrollPanel", first);
			Run("click NextPage");
			Assert.True(app.Until(() => rows.Controls.Count == second), button);
			// A double tap on previous: the second lands on page 1 before the first page arrives.
			Run("click PreviousPage", "click PreviousPage");
			// After the double tap the first page is shown again, not an empty page before it.
			Assert.True(app.Until(() => rows.Controls.Count == first), button);
			Run("click NextPage");
			Assert.True(app.Until(() => rows.Controls.Count == second), button);
			Run("click " + panel + "/CloseButton");
		}
	}

	[Fact]
	public void AContactIsDeletedAfterConfirmation()
	{
		using var app = LoggedIn();
		SecondContact(app);
		var rows = OpenList(app, "Contacts", "UserContactListPanel/ContactsScrollPanel", 2);
		Run("click ContactRow/DeleteContact@GUIDE Anna");
		// The delete click only raises the confirmation panel; nothing is removed until it is
		// validated.
		Assert.True(Shown("ConfirmationPanel"));
		Run("click ValidateButton");
		// The row leaves the list as soon as the confirmation is validated; the server record is
		// polled afterwards.
		Assert.Equal(new[] { "WALKER Neo" }, Labels(rows, "ContactLabel"));
		Assert.True(app.Until(() => Records(app, "contacts").Select(c => (string)c["linkeduserdoi"]).SequenceEqual(new[] { "u-neo" })));
	}

	[Fact]
	public void ListsOpenedLoggedOutShowTheNotConnectedError()
	{
		// The app is launched but never logged in.
		using var app = new App();
		Assert.True(app.Launched());
		foreach (var button in new[] { "SharedGeoSounds", "Contacts", "History", "Favorites", "Resources" })
		{
			Run("click " + button);
			// Each list button must raise the not-connected error; the button name is passed as
			// the message of a failing assert.
			Assert.True(ErrorShown(app, "ERROR_notconnected"), button);
			// The error panel is closed and its disappearance awaited so the next button does not
			// hit an open panel.
			Run("click ErrorPanel/CloseButton");
			Assert.True(app.Until(() => !Shown("ErrorPanel")));
		}
	}

	[Fact]
	public void MyHistoryIsBrowsed()
	{
		using var app = LoggedIn();
		FavouritesAndHistory(app);
		var rows = OpenList(app, "History", "UserHistoryListPanel/HistoryScrollPanel", 2);
		// Each history label is a date, further text, then " - " and the sound title.
		Assert.All(Labels(rows, "GeoLabel"), l => Assert.Matches(@"^\d{4}-\d\d-\d\d .* - (Canal water|Market voices)$", l));
		// Authors are sorted before comparing because the history order is not part of this check.
		Assert.Equal(new[] { "Anna Guide", "Demo User" }, Labels(rows, "GeoAuthor").OrderBy(a => a));
		// Every history row is ticked because FavouritesAndHistory favourited both sounds it
		// opened.
		Assert.All(rows.Controls, r => Assert.True(((dfCheckbox)r.Find("FavoritesCheckbox")).IsChecked));
	}

	[Fact]
	public void AHistoryEntryIsDeletedAndAnotherUnfavourited()
	{
		using var app = LoggedIn();
		FavouritesAndHistory(app);
		var rows = OpenList(app, "History", "UserHistoryListPanel/HistoryScrollPanel", 2);
		// The row authored by the demo user is the canal sound, so unticking it leaves only
		// gs-market among the favourites.
		Run("check HistoryRow/FavoritesCheckbox@Demo User false");
		Assert.True(app.Until(() => Records(app, "favorites").Select(f => (string)f["geosound_doi"]).SequenceEqual(new[] { "gs-market" })));
		// Deleting the guide's row removes the market sound's entry and leaves one label ending in
		// the canal title.
		Run("click HistoryRow/DeleteHistory@Anna Guide");
		Assert.EndsWith(" - Canal water", Labels(rows, "GeoLabel").Single());
		Assert.True(app.Until(() => Records(app, "history").Select(h => (string)h["geosound_doi"]).SequenceEqual(new[] { "gs-canal" })));
	}

	[Fact]
	public void MyHistoryIsCleared()
	{
		using var app = LoggedIn();
		FavouritesAndHistory(app);
		var rows = OpenList(app, "History", "UserHistoryListPanel/HistoryScrollPanel", 2);
		Run("click ClearButton");
		Assert.True(app.Until(() => Records(app, "history").Count == 0 && rows.Controls.Count == 0));
		// Clearing the history leaves both favourites in place.
		Assert.Equal(2, Records(app, "favorites").Count);
	}

	[Fact]
	public void MyResourcesDashboardFillsItsFiveLists()
	{
		using var app = LoggedIn();
		FavouritesAndHistory(app);
		Run("click Resources");
		dfScrollPanel L(string name) => List("UserResourcesPanel/" + name + "ScrollPanel");
		// The five dashboard lists load independently, so the wait lasts until each one has at
		// least one row.
		Assert.True(app.Until(() => new[] { "GeoSounds", "Favorites", "History", "Contacts", "SoundCourses" }.All(n => L(n).Controls.Count > 0)));
		// The dashboard lists only the demo user's own sounds; the guide's market sound is not
		// among them.
		Assert.Equal(new[] { "Canal water", "Lift bridge" }, Labels(L("GeoSounds"), "GeoLabel").OrderBy(t => t));
		Assert.Equal(new[] { "Canal water", "Market voices" }, Labels(L("Favorites"), "GeoLabel").OrderBy(t => t));
		Assert.Equal(2, L("History").Controls.Count);
		Assert.Equal(new[] { "GUIDE Anna" }, Labels(L("Contacts"), "ContactLabel"));
		Assert.Equal(new[] { "Along the quay" }, Labels(L("SoundCourses"), "SoundCourseLabel"));
		Run("click UserResourcesPanel/CloseButton");
		Assert.True(app.Until(() => !Shown("UserResourcesPanel")));
	}

	[Fact]
	public void AFavouriteIsRemovedFromTheFavouritesList()
	{
		using var app = LoggedIn();
		FavouritesAndHistory(app);
		var rows = OpenList(app, "Favorites", "UserFavoritesListPanel/FavoritesScrollPanel", 2);
		// The author order is asserted as shown: the demo user's sound comes before the guide's.
		Assert.Equal(new[] { "Demo User", "Anna Guide" }, Labels(rows, "GeoAuthor"));
		Run("click DeleteFavorites@Market voices");
		Assert.Equal(new[] { "Canal water" }, Labels(rows, "GeoLabel"));
		Assert.True(app.Until(() => Records(app, "favorites").Select(f => (string)f["geosound_doi"]).SequenceEqual(new[] { "gs-canal" })));
		Assert.False(Shown("ErrorPanel"));
	}

	[Fact]
	public void OnTheDashboardAFavouriteIsRemovedAndTheHistoryTicksFollow()
	{
		using var app = LoggedIn();
		FavouritesAndHistory(app);
		Run("click Resources");
		var history = List("UserResourcesPanel/HistoryScrollPanel");
		Assert.True(app.Until(() => history.Controls.Count == 2 && List("UserResourcesPanel/FavoritesScrollPanel").Controls.Count == 2));
		Run("click ResourcesFavoriteRow/DeleteFavorites@Market voices");
		// Removing a favourite on the dashboard keeps both history rows but leaves only one of
		// them ticked.
		Assert.True(app.Until(() => history.Controls.Count == 2 && history.Controls.Count(r => ((dfCheckbox)r.Find("FavoritesCheckbox")).IsChecked) == 1));
		// The store keeps only the canal favourite.
		Assert.Equal(new[] { "gs-canal" }, Records(app, "favorites").Select(f => (string)f["geosound_doi"]));
	}

	[Fact]
	public void OnTheDashboardADeletedContactLeavesTheList()
	{
		using var app = LoggedIn();
		SecondContact(app);
		Run("click Resources");
		var contacts = List("UserResourcesPanel/ContactsScrollPanel");
		Assert.True(app.Until(() => contacts.Controls.Count == 2));
		// Delete and validate are sent in one Run, so the confirmation appears and is accepted
		// back to back.
		Run("click ResourcesContactRow/DeleteContact@GUIDE Anna", "click ValidateButton");
		// The dashboard drops the contact row at once; the record count is polled afterwards.
		Assert.Equal(new[] { "WALKER Neo" }, Labels(contacts, "ContactLabel"));
		Assert.True(app.Until(() => Records(app, "contacts").Count == 1));
	}
}

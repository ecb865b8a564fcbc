/*
 * Tests for channels and guides, played through the same script lines. They read the result from
 * the map's geo markers, from CChannel.Instance's current channel, and from rows built with
 * CDataMonoChannel components. Names such as "ChannelCheckbox@Ourcq" pick a control in the row
 * with that title. Server channel records are read under app.Server.Sync.
 */
using System.Linq;
using IXNOTOR;
using UnityEngine;
using UnitySlippyMap;
using Xunit;
using Rec = System.Collections.Generic.Dictionary<string, object>;

// Channels and guides, from the header, the left menu and the panels' controls.
public class ChannelTests
{
	static CChannel Ch => CChannel.Instance;
	/// <summary>
	/// Compares the marker keys with the given dois regardless of order, as exact sets.
	/// OnMap("gs-market") is false while gs-canal is also on the map.
	/// </summary>
	static bool OnMap(params string[] dois) => Map.Instance.GeoMarkers.Keys.OrderBy(k => k).SequenceEqual(dois.OrderBy(k => k));
	/// <summary>
	/// The first channel panel with this title whose parent is named after the scroll panel. It
	/// gives null until the rows are built, so callers wait for it with Until.
	/// </summary>
	static dfPanel Row(string scroll, string title) => Object.FindObjectsOfType<CDataMonoChannel>().Select(m => m.GetComponent<dfPanel>())
		.FirstOrDefault(p => p.Parent != null && p.Parent.name == scroll && p.GetComponent<CDataMonoChannel>().title == title);
	static void Run(params string[] lines) { foreach (var l in lines) Player.Program.Run(l); }
	static dfControl C(string name) => Player.Program.Control(name);
	static bool Shown(string panel) => C(panel).IsShown;
	/// <summary>
	/// SingleOrDefault gives null when no channel has this title and throws when two do.
	/// </summary>
	static Rec Channel(App app, string title) { lock (app.Server.Sync) return app.Server.Records("channels").SingleOrDefault(c => (string)c["channel_title"] == title); }

	static App Start(string login = null)
	{
		var app = new App();
		Assert.True(app.Launched());
		if (login != null) Assert.True(app.LogIn(login));
		return app;
	}

	// The left menu's CANAUX opens the selector with its rows.
	static void OpenSelector(App app)
	{
		App.OpenMenu();
		Run("click ChannelsButton");
		// The Ourcq row proves that the selector has loaded its rows.
		Assert.True(app.Until(() => Row("ChannelScrollPanel", "Ourcq") != null));
	}

	[Fact]
	public void ChoosingAChannelInTheSelectorReloadsTheMapForIt()
	{
		using var app = Start();
		OpenSelector(app);
		// The selector is closed and opened again; after the waits its rows must still be there.
		Run("click ChannelSelectorPanel/CloseButton", "wait 0.2", "click ChannelsButton", "wait 1.5");
		Assert.NotNull(Row("ChannelScrollPanel", "Ourcq"));
		Run("check ChannelCheckbox@Ourcq true");
		Assert.True(app.Until(() => OnMap("gs-market")));
		Assert.Equal("ch-ourcq", Ch.CurrentChannel.doi);
		// The map centre after choosing Ourcq, as longitude then latitude rounded to 4 decimals.
		Assert.Equal(new[] { 2.3862, 48.8869 }, Map.Instance.CenterWGS84.Select(v => System.Math.Round(v, 4)));
		Assert.True(app.Until(() => !Shown("ChannelSelectorPanel")));
		Assert.True(app.Until(() => C("Footer/GeoSoundBlock/Title").Text == "Market voices" && C("Footer/GeoSoundBlock").IsVisible), "the footer shows the sound in the channel's colour");
	}

	[Fact]
	public void ChoosingAChannelInTheHeaderAppliesItsMapSettings()
	{
		using var app = Start();
		Run("click ChannelTitle");
		Assert.True(app.Until(() => Row("ChannelScrollPanel", "Ourcq") != null));
		// The waits let the header list settle before a row is clicked.
		Run("wait 1", "click Title@Ourcq");
		Assert.True(app.Until(() => OnMap("gs-market") && !Shown("ChannelListPanel")));
		// The channel's map settings apply: zoom 18 and .png tiles.
		Assert.Equal(18, Map.Instance.CurrentZoom);
		Assert.Equal(".png", Object.FindObjectOfType<OSMTileLayer>().TileImageExtension);
		Assert.Equal("Ourcq (Quay)", C("ChannelTitle").Text);
		Run("click ChannelTitle");
		Assert.True(app.Until(() => Row("ChannelScrollPanel", "La Villette") != null));
		// Clicking the header title while the list is open closes the list.
		Run("wait 1", "click ChannelTitle");
		Assert.True(app.Until(() => !Shown("ChannelListPanel")), "the title closes the list");
		Run("click ChannelTitle");
		Assert.True(app.Until(() => Row("ChannelScrollPanel", "La Villette") != null));
		Run("wait 1", "click HeaderChannelRow@La Villette");
		Assert.True(app.Until(() => OnMap("gs-canal", "gs-market") && C("ChannelTitle").Text == "La Villette (Bassin)"));
		// La Villette's own settings give zoom 17 and both markers on the map.
		Assert.Equal(17, Map.Instance.CurrentZoom);
	}

	[Fact]
	public void AChannelSheetShowsTheChannelAndSharesItsLink()
	{
		using var app = Start();
		Run("click ChannelTitle");
		Assert.True(app.Until(() => Row("ChannelScrollPanel", "Ourcq") != null));
		Run("click InfoButton@Ourcq");
		Assert.Equal("The market on the quay.", C("FlatChannelPanel/Scroll Panel/Bind_description").Text);
		Run("click ShareButton");
		// Sharing opens a URL that ends with the escaped player link carrying the channel's doi.
		Assert.EndsWith(System.Uri.EscapeDataString("IxnoTorPlayer.php?channeldoi=ch-ourcq"), Application.OpenedURLs.Last());
		Run("click FlatChannelPanel/CloseWindow");
		Assert.True(app.Until(() => !Shown("FlatChannelPanel")));
		OpenSelector(app);
		Run("click InfoButton@La Villette");
		Assert.True(Shown("FlatChannelPanel"));
		Assert.Equal("Bassin", C("FlatChannelPanel/Scroll Panel/Bind_subtitle").Text);
	}

	[Fact]
	public void AProUserCreatesAChannelAndEditsOneKeepingItsSubtitle()
	{
		using var app = Start("guide");
		OpenSelector(app);
		// Guide's new channel records guide's doi as owner, along with the subtitle typed.
		Run("click AddButton", "type BindEdit_title Night", "type BindEdit_subtitle Evening", "click CreateButton");
		Assert.True(app.Until(() => Row("ChannelScrollPanel", "Night") != null));
		var made = Channel(app, "Night");
		Assert.Equal("u-guide", made["channel_ownerdoi"]);
		Assert.Equal("Evening", made["channel_subtitle"]);
		Run("click EditButton@Ourcq");
		Assert.Equal("Quay", C("BindEdit_subtitle").Text);
		// Only the title is retyped, so the subtitle must stay "Quay" on the server.
		Run("type BindEdit_title Ourcq market", "click UpdateButton");
		Assert.True(app.Until(() => Row("ChannelScrollPanel", "Ourcq market") != null));
		Assert.Equal("Quay", Channel(app, "Ourcq market")["channel_subtitle"]);
		Run("click EditButton@Night");
		Assert.True(Shown("EditChannelPanel"));
		Run("click EditChannelPanel/CloseButton", "click ChannelSelectorPanel/CloseButton");
		Assert.True(app.Until(() => !Shown("EditChannelPanel") && !Shown("ChannelSelectorPanel")));
	}

	[Fact]
	public void AChannelWithoutTitleIsRefused()
	{
		using var app = Start("guide");
		OpenSelector(app);
		Run("click AddButton", "type BindEdit_subtitle Evening", "click CreateButton");
		Assert.True(app.Until(() => Shown("ErrorPanel") && C("ErrorPanel/InformationMessageContent").Text == CTextResources.Instance.getError("ERROR_empty_title"), 300));
		// The lock guards the read of the shared records. Nothing was stored, and the editor stays
		// open for a correction.
		lock (app.Server.Sync) Assert.DoesNotContain(app.Server.Records("channels"), c => (string)c["channel_subtitle"] == "Evening");
		Assert.True(Shown("EditChannelPanel"));
	}

	[Fact]
	public void APartUserMayNotAddAChannelAndOnlyItsOwnerMayEditIt()
	{
		using var app = Start("demo");
		OpenSelector(app);
		// Neither the add button nor Ourcq's edit button opens the editor for demo, while La
		// Villette's does.
		Run("click AddButton", "click EditButton@Ourcq");
		Assert.False(Shown("EditChannelPanel"));
		Run("click EditButton@La Villette");
		Assert.True(Shown("EditChannelPanel"));
		Assert.Equal("La Villette", C("BindEdit_title").Text);
	}

	[Fact]
	public void AGuideIsChosenInTheGuideListThatClosesAndTakesNoTapWhenClosedOrTheErrorIsShownWhenItsChannelCannotBeHad()
	{
		using var app = Start();
		// Opens the guide list from the left menu and lets it settle.
		void OpenGuides() { App.OpenMenu(); Run("click ApplicationsButton", "wait 0.5"); }
		Assert.False(Shown("ApplicationPanel"));
		OpenGuides();
		Assert.True(app.Until(() => GameObject.Find("app-ourcq") != null) && Shown("app-ourcq/Title"));
		Assert.Contains("getApplicationIcon&application_doi=app-ourcq", GameObject.Find("app-ourcq").GetComponent<dfPanel>().Find<dfWebSprite>("Picture").URL);
		// Twice over, a tap on a guide's title after the panel has closed must not change the
		// channel, which stays ch-villette.
		for (int i = 0; i < 2; i++)
		{
			Run("click ApplicationPanel/CloseWindow", "wait 0.5");
			Assert.False(Shown("ApplicationPanel"));
			Run("click app-ourcq/Title", "wait 0.5");
			Assert.Equal("ch-villette", Ch.CurrentChannel.doi);
			OpenGuides();
		}
		// Reopening the list must not duplicate the guide's row.
		Assert.Single(Object.FindObjectsOfType<CDataMonoApplication>(), a => a.name == "app-ourcq");
		Run("click app-ourcq/Title");
		Assert.True(app.Until(() => Ch.CurrentChannel.doi == "ch-ourcq"));
		Assert.Equal("app-ourcq", app.Root.application_doi);
		Assert.True(app.Until(() => C("INFO/Bind_title").Text == "Ourcq walk" && !Shown("ApplicationPanel")));
		OpenGuides();
		// Choosing this entry returns to ch-villette and restores the "IxnoTor" title.
		Run("click YOUR_DOI_KEY");
		Assert.True(app.Until(() => Ch.CurrentChannel.doi == "ch-villette" && C("INFO/Bind_title").Text == "IxnoTor" && !Shown("ApplicationPanel")));
		app.Server.Stop();
		OpenGuides();
		Run("click app-ourcq/Title", "wait 1");
		// With the server stopped, the error shows and CError holds no pending error for the
		// request.
		Assert.True(Shown("ErrorPanel") && !CError.Instance.IsError("getApplicationHighlightChannel"), "the failed request's error is shown, not left pending");
	}
}

using System.Linq;
using EVENTS;
using IXNOTOR;
using UnityEngine;
using UnitySlippyMap;
using Xunit;

public class ChannelTests
{
	static CChannel Ch => CChannel.Instance;
	static bool OnMap(params string[] dois) => Map.Instance.GeoMarkers.Keys.OrderBy(k => k).SequenceEqual(dois.OrderBy(k => k));
	static dfPanel Row(string scroll, string title) => Object.FindObjectsOfType<CDataMonoChannel>().Select(m => m.GetComponent<dfPanel>())
		.FirstOrDefault(p => p.Parent != null && p.Parent.name == scroll && p.GetComponent<CDataMonoChannel>().title == title);

	static App Start()
	{
		var app = new App();
		Assert.True(app.Launched());
		return app;
	}

	[Fact]
	public void ChoosingAChannelInTheSelectorReloadsTheMapForIt()
	{
		using var app = Start();
		app.Root.GetComponent<CGuiChannelSelector>().OpenChannelSelectorPanel();
		Assert.True(app.Until(() => Row("ChannelScrollPanel", "Ourcq") != null));
		Row("ChannelScrollPanel", "Ourcq").Find<dfCheckbox>("ChannelCheckbox").DoCheck(true);
		Assert.True(app.Until(() => OnMap("gs-market")));
		Assert.Equal("ch-ourcq", Ch.CurrentChannel.doi);
		Assert.Equal(new[] { 2.3862, 48.8869 }, Map.Instance.CenterWGS84.Select(v => System.Math.Round(v, 4)));
	}

	[Fact]
	public void ChoosingAChannelInTheHeaderAppliesItsMapSettings()
	{
		using var app = Start();
		Object.FindObjectOfType<CLayoutHeader>().ToggleChannelListPanel();
		Assert.True(app.Until(() => Row("ChannelScrollPanel", "Ourcq") != null));
		Row("ChannelScrollPanel", "Ourcq").DoClick();
		Assert.True(app.Until(() => OnMap("gs-market")));
		Assert.Equal(18, Map.Instance.CurrentZoom);
		Assert.Equal(".png", Object.FindObjectOfType<OSMTileLayer>().TileImageExtension);
		Assert.Equal("Ourcq (Quay)", Player.Program.Control("ChannelTitle").Text);
	}

	[Fact]
	public void AChannelSheetShowsTheChannelAndSharesItsLink()
	{
		using var app = Start();
		Object.FindObjectOfType<CLayoutHeader>().ToggleChannelListPanel();
		Assert.True(app.Until(() => Row("ChannelScrollPanel", "Ourcq") != null));
		Row("ChannelScrollPanel", "Ourcq").Find("InfoButton").DoClick();
		Assert.Equal("The market on the quay.", Player.Program.Control("FlatChannelPanel/Scroll Panel/Bind_description").Text);
		Player.Program.Control("ShareButton").DoClick();
		Assert.EndsWith(System.Uri.EscapeDataString("IxnoTorPlayer.php?channeldoi=ch-ourcq"), Application.OpenedURLs.Last());
	}

	[Fact]
	public void AProUserCreatesAChannelAndEditsIt()
	{
		using var app = Start();
		Assert.True(app.LogIn("guide"));
		app.Root.GetComponent<CGuiChannelSelector>().OpenChannelSelectorPanel();
		Assert.True(app.Until(() => Row("ChannelScrollPanel", "Ourcq") != null));
		Assert.True(Player.Program.Control("AddButton").enabled);
		Player.Program.Control("AddButton").DoClick();
		Player.Program.Control("BindEdit_title").DoTextChanged("Night");
		Player.Program.Control("CreateButton").DoClick();
		Assert.True(app.Until(() => Row("ChannelScrollPanel", "Night") != null));
		var made = app.Server.Records("channels").Single(c => (string)c["channel_title"] == "Night");
		Assert.Equal("u-guide", made["channel_ownerdoi"]);
		Row("ChannelScrollPanel", "Night").Find("EditButton").DoClick();
		Player.Program.Control("BindEdit_title").DoTextChanged("Night walk");
		Player.Program.Control("UpdateButton").DoClick();
		Assert.True(app.Until(() => Row("ChannelScrollPanel", "Night walk") != null));
		Assert.Equal("Night walk", made["channel_title"]);
	}

	[Fact]
	public void OnlyAProUserMayAddAChannelAndOnlyItsOwnerMayEditIt()
	{
		using var app = Start();
		Assert.True(app.LogIn("demo"));
		app.Root.GetComponent<CGuiChannelSelector>().OpenChannelSelectorPanel();
		Assert.True(app.Until(() => Row("ChannelScrollPanel", "Ourcq") != null));
		Assert.False(Player.Program.Control("AddButton").enabled);
		Assert.True(Row("ChannelScrollPanel", "La Villette").Find("EditButton").enabled);
		Assert.False(Row("ChannelScrollPanel", "Ourcq").Find("EditButton").enabled);
	}

	[Fact]
	public void ChoosingAGuideGoesToItsFeaturedChannelAndShowsItInTheMenu()
	{
		using var app = Start();
		Object.FindObjectOfType<CGuiApplication>().loadPages();
		Assert.True(app.Until(() => GameObject.Find("app-ourcq") != null));
		var item = GameObject.Find("app-ourcq").GetComponent<dfPanel>();
		Assert.Contains("getApplicationIcon&application_doi=app-ourcq", item.Find<dfWebSprite>("Picture").URL);
		item.DoClick();
		Assert.True(app.Until(() => Ch.CurrentChannel.doi == "ch-ourcq"));
		Assert.Equal("app-ourcq", app.Root.application_doi);
		Assert.True(app.Until(() => Player.Program.Control("INFO/Bind_title").Text == "Ourcq walk"));
	}
}

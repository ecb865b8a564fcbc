using System;
using System.Collections.Generic;
using System.Linq;
using EVENTS;
using IXNOTOR;
using UnitySlippyMap;
using UnityEngine;
using Xunit;
using P = Player.Program;

// Jobs on geosounds: consulting (sheet, full panel, lists, favourites) and authoring (create, edit, sound, flags, move, delete, link).
public class GeoSoundTests
{
	static void Raise(GameEventType t, string target, dfControl c = null) => CEvents.instance.Raise(new GameEvent(t, target, c));
	static T Ui<T>(string name) where T : dfControl => (T)P.Control(name);
	static Dictionary<string, object> Geo(App app, string doi) => app.Server.Records("geosounds").Single(g => (string)g["geosound_doi"] == doi);
	static CGuiGeoSound Gui => IxnoTor.Instance.GetComponent<CGuiGeoSound>();

	static App Start(bool login = true, Action<App> seed = null)
	{
		var app = new App();
		seed?.Invoke(app);
		Assert.True(app.Launched());
		if (!login) return app;
		P.Call("CGuiUser", "OpenLoginPanel");
		Ui<dfTextbox>("login").DoTextChanged("demo");
		Ui<dfTextbox>("password").DoTextChanged("demo");
		Raise(GameEventType.Login, "CGuiUser");
		Assert.True(app.Until(() => CUser.Instance.IsConnected));
		return app;
	}

	// A finger on the marker once it is shown (its collider sized to its radius).
	static void Tap(App app, string doi)
	{
		var m = Map.Instance.GeoMarkers[doi];
		Assert.True(app.Until(() => m.GetComponent<SphereCollider>().radius != 0.5f));
		P.Run(FormattableString.Invariant($"tap {m.CoordinatesWGS84[0]} {m.CoordinatesWGS84[1]}"));
	}

	[Fact]
	public void TappingAMarkerOpensItsSheetWithViewsCountedAndTheCarousel()
	{
		using var app = Start(false, a => Geo(a, "gs-canal")["geosound_url"] = "www.example.org/canal");
		Tap(app, "gs-canal");
		app.Until(() => Ui<dfPanel>("Next").enabled, 200);
		Assert.True(Ui<dfPanel>("Next").enabled, $"{P.Control("Next")} {Ui<dfLabel>("FlatGeoSoundPanel/HeaderTitle").Text} {CError.Instance.IsError("listGeoSoundPicture")} {string.Join(",", app.Server.Records("pictures").Select(p => string.Join(";", p.Select(kv => kv.Key + "=" + kv.Value))))}");
		Assert.Equal("Canal water", Ui<dfLabel>("FlatGeoSoundPanel/HeaderTitle").Text);
		Assert.True(app.Until(() => (long)Geo(app, "gs-canal")["geosound_nbview"] == 4));
		var picture = Ui<dfWebSprite>("Bind_picture");
		Raise(GameEventType.NextPage, "CGuiFlatGeoSound");
		Assert.Contains("pic-canal", picture.URL);
		Assert.EndsWith("width=0&height=0", Ui<dfWebSprite>("ZoomImage").URL);
		Raise(GameEventType.PreviousPage, "CGuiFlatGeoSound");
		Assert.Null(Ui<dfWebSprite>("ZoomImage").URL);
		Assert.False(Ui<dfScrollPanel>("ZoomPicture").IsVisible);
		P.Call("CGuiFlatGeoSound", "OpenURL");
		Raise(GameEventType.ShareOnFaceBook, "CGuiFlatGeoSound");
		Assert.Contains("http://www.example.org/canal", Application.OpenedURLs);
		Assert.Contains(Application.OpenedURLs, u => u.Contains("facebook.com/sharer") && u.Contains("gs-canal"));
	}
}

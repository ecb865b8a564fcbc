using System;
using System.Linq;
using IXNOTOR;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Shared start of the app for tests: the server replacement on a free port, a fresh engine and data folder, the scene built by Player.
public sealed class App : IDisposable
{
	public readonly IxnoServer.WebServer Server = new IxnoServer.WebServer();
	public readonly IxnoTor Root;

	public App()
	{
		Server.Start(0);
		Engine.Reset();
		Engine.DataFolder = System.IO.Directory.CreateTempSubdirectory("ixnotor").FullName;
		Root = Player.Scene.Build(Server.BaseUrl);
	}

	public bool Until(Func<bool> done, int maxFrames = 3000) => Engine.RunUntil(done, maxFrames);

	/// <summary>Steps until the launch is done: the featured channel current, the welcome panel closed by its button (markers wait while a panel is open), its geosounds on the map, the nearby sounds downloaded.</summary>
	public bool Launched()
	{
		if (!Until(() => Root.applicationLaunched && CChannel.Instance.CurrentChannel.doi != CChannel.PUBLIC)) return false;
		Player.Program.Control("WelcomeButton").DoClick();
		var markers = UnitySlippyMap.Map.Instance.GeoMarkers.Values;
		return Until(() => markers.Count > 0 && !markers.Any(m => m.GetComponent<CMarkerSoundLoader>().IsDownloading));
	}

	/// <summary>Logs in through the login panel, opened by the navigation bar's Login button, typing as the user does and clicking its Login button.</summary>
	public bool LogIn(string login, string password = null)
	{
		foreach (var line in new[] { "click Login", "type login " + login, "type password " + (password ?? login), "click LoginButton" }) Player.Program.Run(line);
		return Until(() => CUser.Instance.IsConnected);
	}

	/// <summary>Opens the left menu by the header's menu button (closing it first when it is open, so that it is rebuilt), each time once the menu's slide has ended.</summary>
	public static void OpenMenu()
	{
		Engine.RunUntil(() => false, 15);
		if (UnityEngine.Object.FindObjectOfType<CGuiLeftMenu>().IsOpen) { Player.Program.Run("click MenuButton"); Engine.RunUntil(() => false, 15); }
		Player.Program.Run("click MenuButton");
		Engine.RunUntil(() => false, 15);
	}

	/// <summary>Chooses a channel by ticking its row in the selector, opened by the left menu's CANAUX.</summary>
	public bool ChooseChannel(string row, string doi)
	{
		OpenMenu();
		Player.Program.Run("click ChannelsButton");
		if (!Until(() => Player.Program.Control("ChannelScrollPanel").Controls.Count > 0)) return false;
		Player.Program.Run("check ChannelCheckbox@" + row + " true");
		return Until(() => CChannel.Instance.CurrentChannel.doi == doi);
	}

	/// <summary>A picked picture: a PNG file in the data folder, red above and blue below.</summary>
	public static string Picture(string name, int w = 600, int h = 400)
	{
		var t = new Texture2D(w, h);
		t.SetPixels(Enumerable.Range(0, w * h).Select(i => i / w < h / 2 ? new Color(0, 0, 1) : new Color(1, 0, 0)).ToArray());
		var f = System.IO.Path.Combine(Engine.DataFolder, name);
		System.IO.File.WriteAllBytes(f, t.EncodeToPNG());
		return f;
	}

	/// <summary>The red, green and blue of a stored PNG's top-left and bottom-left pixels.</summary>
	public static string Corners(byte[] png)
	{
		var i = StbImageSharp.ImageResult.FromMemory(png, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
		string at(int o) => $"{i.Data[o]},{i.Data[o + 1]},{i.Data[o + 2]}";
		return at(0) + " " + at((i.Height - 1) * i.Width * 4);
	}

	public void Dispose() { Engine.Reset(); Server.Stop(); }
}

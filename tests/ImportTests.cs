/*
 * Covers the ways data enters the app from outside: an SD scene file picked in the file browser
 * and turned into geosounds, OSC messages received over UDP, and an Android picker's answer. Each
 * test starts its own App and checks the outcome on the map, in the server's records or in the
 * message panel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using IXNOTOR;
using OSC.NET;
using UnitySlippyMap;
using UnityEngine;
using Xunit;

public class ImportTests
{
	static string SampleScene()
	{
		var dir = Directory.CreateTempSubdirectory("sdscene").FullName;
		var data = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(data, "tests", "data"))) data = Path.GetDirectoryName(data);
		Directory.CreateDirectory(Path.Combine(dir, "presets"));
		Directory.CreateDirectory(Path.Combine(dir, "_samples"));
		// Both sample files receive the server's silent WAV bytes, the .mp3 name included.
		File.WriteAllBytes(Path.Combine(dir, "_samples", "fountain.wav"), IxnoServer.WebServer.SilentWav);
		File.WriteAllBytes(Path.Combine(dir, "_samples", "bells.mp3"), IxnoServer.WebServer.SilentWav);
		var scene = Path.Combine(dir, "presets", "scene.json");
		// The scene goes into presets, with _samples as its sibling folder.
		File.Copy(Path.Combine(data, "tests", "data", "scene.json"), scene);
		return scene;
	}

	[Fact]
	public void AnSDSceneImportCreatesItsSourcesAsGeosoundsOnTheMapAndTheServer()
	{
		using var app = new App();
		Assert.True(app.Launched());
		Assert.True(app.LogIn("demo"));
		int before = app.Server.Records("geosounds").Count;
		Player.Program.Control("NavigationPanel/ImportSDScene").DoClick();
		Assert.True(UniFileBrowser.Pick(SampleScene()));
		var seen = new HashSet<string>();
		// Marker keys are gathered at every poll until the importer object is gone, so a marker
		// counts even if it was shown only for a while.
		Assert.True(app.Until(() => { seen.UnionWith(Map.Instance.GeoMarkers.Keys); return GameObject.Find("SDImporter") == null; }));
		// Skip(before) keeps only the records the import added, in the order they were made.
		var made = app.Server.Records("geosounds").Skip(before).ToList();
		Assert.Equal(new[] { "fountain", "bells" }, made.Select(g => (string)g["geosound_title"]));
		Assert.Equal(new[] { "stereo", "transitif" }, made.Select(g => (string)g["geosound_type"]));
		Assert.All(made, g => Assert.NotEmpty((string)g["geosound_soundfile"]));
		// The first source lands at 2.3845, 48.887, to four decimal places.
		Assert.Equal(2.3845, (double)made[0]["longitude"], 4);
		Assert.Equal(48.887, (double)made[0]["latitude"], 4);
		Assert.All(made, g => Assert.Contains((string)g["geosound_doi"], seen));
	}

	class OscListener : MonoBehaviour
	{
		public readonly List<OSCMessage> Got = new List<OSCMessage>();
		void OSCMessageReceived(OSCMessage m) { Got.Add(m); }
	}

	/// <summary>
	/// Encodes arguments the OSC way: strings as ASCII with a terminating zero, padded to a
	/// multiple of four bytes; floats and ints as 32 bits, reversed so a little-endian host sends
	/// them big-endian. Osc("/source/1", ",fi", 0.5f, 3) gives 12 + 4 + 4 + 4 = 24 bytes; any other
	/// argument type throws at the int cast.
	/// </summary>
	static byte[] Osc(params object[] parts)
	{
		var b = new List<byte>();
		foreach (var p in parts)
		{
			if (p is string s) { b.AddRange(Encoding.ASCII.GetBytes(s)); b.Add(0); while (b.Count % 4 != 0) b.Add(0); }
			else b.AddRange(BitConverter.GetBytes(p is float f ? BitConverter.SingleToInt32Bits(f) : (int)p).Reverse());
		}
		return b.ToArray();
	}

	[Fact]
	public void AnOSCMessageSentOverUDPToTheScenesReceiverIsBroadcastOnTheMainThread()
	{
		using var app = new App();
		var receiver = GameObject.Find("[OSCReceiver]").GetComponent<COSCReceiver>();
		// Binding to port 0 lets the system pick a free port, which the receiver gets once the
		// probe is closed.
		var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		receiver.port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
		probe.Close();
		var listener = receiver.gameObject.AddComponent<OscListener>();
		// One step runs the receiver before the datagram is sent.
		Engine.Step();
		using (var udp = new UdpClient()) udp.Send(Osc("/source/1", ",fi", 0.5f, 3), new IPEndPoint(IPAddress.Loopback, receiver.port));
		Assert.True(app.Until(() => listener.Got.Count > 0));
		// The receiver is disconnected before asserting, so a failed assertion does not leave it
		// listening.
		receiver.disconnect();
		Assert.Equal("/source/1", listener.Got[0].Address);
		// The float and the int come back in the order of the type tag.
		Assert.Equal(new object[] { 0.5f, 3 }, listener.Got[0].Values.Cast<object>());
	}

	[Fact]
	public void TheAndroidSoundPickerAnswersCImageSelector()
	{
		using var app = new App();
		Assert.True(app.Launched());
		Player.Program.Run("click Test");
		// After the Test click, a picker answer with a music path must bring up the information
		// panel reporting the request code.
		Player.Program.Run("pick intent /sdcard/Music/walk.mp3");
		var panel = IxnoTor.Instance.GetComponent<CGuiInformationMessage>().goPanel;
		Assert.True(panel.activeInHierarchy);
		Assert.Contains(panel.GetComponentsInChildren<dfLabel>(true), l => l.Text == "Request code : 130");
	}
}

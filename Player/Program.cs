// The start: `dotnet run --project Player [baseUrl]` (no baseUrl: the web-service replacement starts in-process), then typed commands on standard input.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using AndroidMediaBrowser;
using UnitySlippyMap;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
	public static class Program
	{
		static void Main(string[] args)
		{
			IxnoServer.WebServer server = null;
			var baseUrl = args.FirstOrDefault();
			if (baseUrl == null) { server = new IxnoServer.WebServer(); server.Start(0); baseUrl = server.BaseUrl; Console.WriteLine("server " + baseUrl); }
			Scene.Build(baseUrl);
			var lines = new BlockingCollection<string>();
			new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
			while (true)
			{
				if (lines.TryTake(out var line))
				{
					Console.WriteLine("> " + line);
					try { if (!Run(line.Trim())) break; }
					catch (Exception e) { Console.WriteLine("! " + (e.InnerException ?? e).Message); }
				}
				else if (Application.isQuitting) { Console.WriteLine("quit"); break; }
				else if (lines.IsCompleted) { Frames(30); break; }
				else Frames(1);
			}
			server?.Stop();
		}

		static void Frames(int n) { for (int i = 0; i < n; i++) { Engine.Step(); Thread.Sleep(33); } }

		/// <summary>Runs one typed command; false on quit.</summary>
		public static bool Run(string line)
		{
			var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#")) return true;
			string rest(int i) => string.Join(" ", w.Skip(i));
			// The control named before the last word (the value), and the place named by lon lat at word 1 or else the map centre.
			dfControl before() => Control(string.Join(" ", w.Skip(1).SkipLast(1)));
			double[] place(bool given) => given ? new[] { D(w[1]), D(w[2]) } : Map.Instance.CenterWGS84;
			switch (w[0])
			{
				case "quit": return false;
				case "wait": Frames((int)(float.Parse(w[1], CultureInfo.InvariantCulture) * 30)); break;
				case "call": Call(w[1], w[2], w.Skip(3).ToArray()); break;
				case "click": Control(rest(1)).DoClick(); break;
				case "type": Control(w[1]).DoTextChanged(rest(2)); break;
				case "check": ((dfCheckbox)before()).DoCheck(bool.Parse(w[^1])); break;
				case "select": ((dfDropdown)before()).DoSelect(int.Parse(w[^1])); break;
				case "slide": ((dfSlider)before()).DoValueChanged((float)D(w[^1])); break;
				case "drag": var to = rest(1).Split(" to "); Control(to[0]).DoDrag(Control(to[1])); break;
				case "pick":
					var p = w.Length > 2 ? rest(2) : null;
					Console.WriteLine((w[1] == "image" ? ImageBrowser.Pick(p) : w[1] == "audio" ? AudioBrowser.Pick(p) : w[1] == "intent" ? AndroidJavaObject.Pick(p) : UniFileBrowser.Pick(p)) ? "picked" : "no picker open");
					break;
				case "tap": Tap(place(w.Length > 2)); break;
				case "hold":
					var at = w.Length > 3 ? 3 : 1;
					Tap(place(at == 3), D(w[at]), w.Length > at + 2 ? new Vector3((float)D(w[at + 1]), (float)D(w[at + 2])) : Vector3.zero);
					break;
				case "gps": Input.location.Feed(D(w[2]), D(w[1])); if (w.Length > 3) Input.compass.Feed((float)D(w[3])); break;
				case "back": Input.SetKey(KeyCode.Escape, true); Frames(1); Input.SetKey(KeyCode.Escape, false); break;
				case "show": Show(Control(rest(1)), ""); break;
				case "map":
					var m = Map.Instance;
					Console.WriteLine($"centre {m.CenterWGS84[0]:F6} {m.CenterWGS84[1]:F6} zoom {m.CurrentZoom}");
					foreach (var kv in m.GeoMarkers) Console.WriteLine($"  marker {kv.Key} {kv.Value.CoordinatesWGS84[0]:F6} {kv.Value.CoordinatesWGS84[1]:F6}");
					break;
				default: Console.WriteLine("commands: call <Component> <Method> [args], click|show <control>, type <control> <text>, check <control> true|false, select <control> <i>, slide <control> <value>, drag <control> to <control>, pick image|audio|file|intent <path>, tap [lon lat], hold [lon lat] <s> [dx dy], gps <lon> <lat> [heading], back, map, wait <s>, quit (a control: name or path end, name@N the Nth shown, name@text the one in the row showing text)"); break;
			}
			return true;
		}

		static double D(string s) => double.Parse(s, CultureInfo.InvariantCulture);

		/// <summary>A control of the scene by name or path end (inactive ones too), visible ones first; name@N is the Nth shown one (a list's rows),
		/// name@text the shown one nearest to a control showing that text (the row of that label).</summary>
		public static dfControl Control(string name)
		{
			var row = name.Contains('@') ? name.Substring(name.IndexOf('@') + 1) : null;
			if (row != null) name = name.Substring(0, name.IndexOf('@'));
			var all = Scene.Roots.SelectMany(r => r.GetComponentsInChildren<dfControl>(true)).Concat(Object.FindObjectsOfType<dfControl>()).Distinct().ToList();
			var found = all.Where(c => c.name.Replace("(Clone)", "") == name || Path(c).EndsWith("/" + name)).ToList();
			if (row == null) found = found.OrderBy(c => c.IsShown ? 0 : 1).ToList();
			else if (int.TryParse(row, out var n)) found = found.Where(c => c.IsShown).Skip(n - 1).ToList();
			else
			{
				// The depth of the nearest parent holding a shown control with that text (deeper is nearer).
				int depth(dfControl c) { for (var a = c; a != null; a = a.Parent) if (a.GetComponentsInChildren<dfControl>().Any(x => x.Text == row && x.IsShown)) return Path(a).Count(ch => ch == '/'); return -1; }
				found = found.Where(c => c.IsShown).Select(c => (c, d: depth(c))).Where(x => x.d >= 0).OrderByDescending(x => x.d).Select(x => x.c).ToList();
			}
			return found.FirstOrDefault() ?? throw new Exception("no control " + name + (row == null ? "" : "@" + row));
		}
		static string Path(Component c) { var p = ""; for (var t = c.transform; t != null; t = t.parent) p = "/" + t.name.Replace("(Clone)", "") + p; return p; }

		/// <summary>Invokes a public method of a scene component as a dfGUI binding would; args converted to the parameter types (a dfControl by name).</summary>
		public static void Call(string component, string method, params string[] args)
		{
			var target = Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(b => b.GetType().Name == component) ?? throw new Exception("no component " + component);
			var m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
				.First(x => x.Name == method && x.GetParameters().Length >= args.Length && x.GetParameters().Skip(args.Length).All(p => p.HasDefaultValue));
			var values = m.GetParameters().Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
			var r = m.Invoke(target, values);
			if (r is IEnumerator e) target.StartCoroutine(e);
			else if (r != null) Console.WriteLine(r);
		}

		static object Convert(string s, Type t)
		{
			if (typeof(dfControl).IsAssignableFrom(t)) return Control(s);
			if (t == typeof(GameObject)) return GameObject.Find(s);
			if (t.IsEnum) return Enum.Parse(t, s);
			return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
		}

		// Presses and releases the mouse over the marker nearest to lon/lat, as a finger on the screen; held for some seconds, then moved by (dx, dy) pixels before it is lifted.
		static void Tap(double[] at, double seconds = 0, Vector3 move = default)
		{
			var mk = Map.Instance.GeoMarkers.Values.OrderBy(k => Math.Pow(k.CoordinatesWGS84[0] - at[0], 2) + Math.Pow(k.CoordinatesWGS84[1] - at[1], 2)).FirstOrDefault()
				?? throw new Exception("no marker");
			var pos = Camera.main.WorldToScreenPoint(mk.transform.position);
			Console.WriteLine("tap " + mk.MarkerDoi + " at " + pos);
			Input.SetMouse(pos, true);
			Frames(3 + (int)(seconds * 30));
			for (int i = 1; i <= 10 && move != Vector3.zero; i++) { Input.SetMouse(pos + move * (i / 10f), true); Frames(1); }
			Input.SetMouse(pos + move, false);
			Frames(2);
		}

		/// <summary>Prints a control and its children, indented, with type, text, shown/checked/enabled states and a web picture's address.</summary>
		public static void Show(dfControl c, string indent)
		{
			var state = (c.IsShown ? "" : " hidden") + (c is dfCheckbox cb && cb.IsChecked ? " checked" : "") + (c.IsEnabled && c.enabled ? "" : " disabled");
			Console.WriteLine($"{indent}{c.name}: {c.GetType().Name}{state}{(string.IsNullOrEmpty(c.Text) ? "" : " \"" + c.Text + "\"")}{(c is dfWebSprite w && !string.IsNullOrEmpty(w.URL) ? " " + w.URL : "")}");
			foreach (var ch in c.Controls) Show(ch, indent + "  ");
		}
	}
}

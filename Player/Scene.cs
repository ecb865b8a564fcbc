// The host's part of Unity's player: builds the scene that src/Views/index.txt describes, then lets the frame loop run it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using IXNOTOR;
using UnityEngine;

namespace Player
{
	public static class Scene
	{
		static readonly List<GameObject> roots = new List<GameObject>();
		/// <summary>The scene's root objects (inactive ones too, without the prefab holder).</summary>
		public static IEnumerable<GameObject> Roots => roots.Where(r => r && r.name != "Prefabs");
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>(), live = new Dictionary<string, GameObject>();

		/// <summary>The folder of the views: Views/ beside the program, else src/Views above the current or program folder.</summary>
		public static string ViewsFolder()
		{
			var here = Path.Combine(AppContext.BaseDirectory, "Views");
			if (File.Exists(Path.Combine(here, "index.txt"))) return here;
			foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
					if (File.Exists(Path.Combine(d.FullName, "src", "Views", "index.txt"))) return Path.Combine(d.FullName, "src", "Views");
			throw new FileNotFoundException("src/Views/index.txt not found");
		}

		/// <summary>Points the app at the web service at baseUrl, creates the scene's objects with their inspector fields and activates them (Awake/OnEnable run; Start on the first frame).</summary>
		public static IxnoTor Build(string baseUrl)
		{
			PlayerPrefs.SetString("WebService_BaseUrl", baseUrl);
			PlayerPrefs.SetString("Map_OsmBaseUrl", baseUrl + "/tiles/");
			var dir = ViewsFolder();
			Resources.ViewsFolder = dir;
			roots.Clear(); prefabs.Clear(); live.Clear();
			var fields = new List<string>();
			var trees = new List<string>();
			foreach (var raw in File.ReadAllLines(Path.Combine(dir, "index.txt")))
			{
				if (raw.Trim().Length == 0 || raw.StartsWith("#") || raw.StartsWith("Resources:")) continue;
				if (raw.StartsWith("scene:")) trees.Add(raw.Substring(6).Trim());
				else if (raw.StartsWith(" ")) trees.Add(raw);
				else fields.Add(raw);
			}
			roots.AddRange(dfView.Build(trees, "index.txt", null));
			foreach (var r in roots) r.tag = r.name == "Main Camera" ? "MainCamera" : r.name == "UI Camera" ? "UICamera" : r.tag;
			var app = roots.Select(r => r.GetComponent<IxnoTor>()).First(a => a != null);
			// The inspector values that are no views: plain prefabs (kept under an inactive holder, as assets are) and numbers.
			var holder = new GameObject("Prefabs");
			holder.SetActive(false);
			roots.Add(holder);
			GameObject Prefab(string n, params Type[] types) { var g = new GameObject(n, types); g.transform.parent = holder.transform; return g; }
			app.backGroundPlane = new GameObject("BackGroundPlane").transform;
			app.userPrefab = Prefab("UserMarker", typeof(AudioListener), typeof(VRAudioKit.HoaAudioListener)).transform;
			app.spherePrefab = Prefab("Sphere", typeof(MeshRenderer)).transform;
			Child(app.spherePrefab, "Cloner/Radius", typeof(MeshRenderer));
			Child(app.spherePrefab, "VoidSprite/Group/Layer/Circle", typeof(RageSpline), typeof(MeshRenderer));
			Child(app.spherePrefab, "Disc");
			Child(app.spherePrefab, "BorneSprite");
			app.goCubeRenderer = Prefab("Cube", typeof(MeshRenderer));
			Child(app.goCubeRenderer.transform, "Info", typeof(TextMesh));
			app.goCylinderRenderer = Prefab("Cylinder", typeof(MeshRenderer));
			app.sphereCenterSize = 2f;
			var cam = Find(roots, "Main Camera").transform;
			cam.position = new Vector3(0f, 3f, 0f);
			cam.rotation = Quaternion.Euler(90f, 0f, 0f);
			app.GetComponent<CGuiGeoSound>().attenuationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
			foreach (var line in fields)
			{
				int dot = line.IndexOf('.'), eq = line.IndexOf(" = ");
				var type = dfView.FindType(line.Substring(0, dot));
				string field = line.Substring(dot + 1, eq - dot - 1).Trim();
				var value = Resolve(line.Substring(eq + 3).Trim(), dir);
				var targets = roots.Concat(prefabs.Values).SelectMany(r => r.GetComponentsInChildren(type, true)).Distinct().ToList();
				if (targets.Count == 0) throw new Exception("index.txt: no " + type.Name + " in the scene");
				foreach (var t in targets) Set(t, field, value);
			}
			foreach (var r in roots.Where(r => r != holder)) r.SetActive(true);
			return app;
		}

		// The object at path under t (made where missing), with these components on the last one.
		static void Child(Transform t, string path, params Type[] types)
		{
			foreach (var n in path.Split('/'))
			{
				var c = t.Find(n);
				if (c == null) (c = new GameObject(n).transform).parent = t;
				t = c;
			}
			foreach (var type in types) t.gameObject.AddComponent(type);
		}

		// A view, a control in it, a scene object, or a plain value (a bool, a number, a string: no view file named).
		static object Resolve(string v, string dir)
		{
			GameObject go;
			string sub = null;
			if (v.StartsWith("scene:")) return Find(roots, v.Substring(6));
			if (!v.Contains(".txt")) return v;
			int slash = v.IndexOf('/');
			if (slash >= 0) { sub = v.Substring(slash + 1); v = v.Substring(0, slash); }
			var file = v.TrimStart('@');
			if (!prefabs.TryGetValue(file, out go)) prefabs[file] = go = dfView.Load(Path.Combine(dir, file));
			if (v.StartsWith("@") && !live.TryGetValue(file, out go))
			{
				var ui = roots.Select(r => r.GetComponent<dfGUIManager>()).First(m => m != null);
				live[file] = go = ui.AddPrefab(prefabs[file]).gameObject;
				go.name = prefabs[file].name;
			}
			return sub == null ? go : Find(new[] { go }, sub);
		}

		// An object of these trees whose path ends with path (as GameObject.Find matches, inactive ones too).
		static GameObject Find(IEnumerable<GameObject> trees, string path)
		{
			foreach (var t in trees.SelectMany(r => r.GetComponentsInChildren<Transform>(true)))
			{
				var p = t.name;
				for (var a = t.parent; a != null; a = a.parent) p = a.name + "/" + p;
				if (p == path || p.EndsWith("/" + path)) return t.gameObject;
			}
			throw new Exception("index.txt: no object " + path);
		}

		// Sets a field or property (walking base types); a GameObject value becomes the GameObject, its Transform or its component of the member's type.
		internal static void Set(object o, string name, object value)
		{
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (var t = o.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(name, all);
				var p = f == null ? t.GetProperty(name, all) : null;
				if (f == null && p == null) continue;
				var type = f != null ? f.FieldType : p.PropertyType;
				if (value is GameObject g && type != typeof(GameObject)) value = type == typeof(Transform) ? g.transform : (object)g.GetComponent(type);
				else if (value is string s) value = type.IsEnum ? Enum.Parse(type, s) : Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
				if (f != null) f.SetValue(o, value); else p.SetValue(o, value);
				return;
			}
			throw new Exception("no member " + name + " in " + o.GetType().Name);
		}
	}
}

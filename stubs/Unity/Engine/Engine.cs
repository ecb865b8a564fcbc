// Stand-in of the Unity engine: the frame loop (Engine), object registry, messages, coroutines, invokes, Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Time
	{
		static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		public static float time { get; internal set; }
		/// <summary>
		/// Fixed for each Step (1/30 by default) instead of measured as in Unity, and Time.time
		/// moves only when Step runs.
		/// </summary>
		public static float deltaTime { get; internal set; } = 1f / 30f;
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
	}

	public static class Engine
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(MonoBehaviour b, string name, float at, float rate)> invokes = new List<(MonoBehaviour, string, float, float)>();
		static readonly List<(Object o, float at)> doomed = new List<(Object, float)>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static int cloning;
		static string dataFolder;

		public static string DataFolder
		{
			get
			{
				var d = dataFolder ?? Environment.GetEnvironmentVariable("IXNOTOR_DATA");
				if (string.IsNullOrEmpty(d)) d = Path.Combine(Directory.GetCurrentDirectory(), "run", "data");
				Directory.CreateDirectory(d);
				return d;
			}
			set { dataFolder = value; }
		}

		public static void Step(float dt = 1f / 30f)
		{
			Time.deltaTime = dt;
			Time.time += dt;
			Time.frameCount++;
			foreach (var b in behaviours.ToArray())
				if (b.isOn && !b.started && !b.destroyed) { b.started = true; Call(b, "Start"); }
			// FixedUpdate runs exactly once per step with the step's own time, while Unity runs it
			// at a fixed timestep, zero or more times per frame.
			foreach (var b in behaviours.ToArray())
				if (b.isOn && b.started && !b.destroyed) Call(b, "FixedUpdate");
			Physics.Step();
			foreach (var b in behaviours.ToArray())
				if (b.isOn && b.started && !b.destroyed) Call(b, "Update");
			foreach (var inv in invokes.ToArray())
			{
				if (inv.at > Time.time || !invokes.Contains(inv)) continue;
				invokes.Remove(inv);
				if (!Object.Alive(inv.b)) continue;
				if (inv.rate > 0) invokes.Add((inv.b, inv.name, inv.at + inv.rate, inv.rate));
				Call(inv.b, inv.name);
			}
			foreach (var c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (!Object.Alive(c.owner) || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
				if (Ready(c)) Tick(c);
			}
			coroutines.RemoveAll(c => c.done);
			foreach (var b in behaviours.ToArray())
				if (b.isOn && b.started && !b.destroyed) Call(b, "LateUpdate");
			foreach (var d in doomed.ToArray())
				if (d.at <= Time.time) { doomed.Remove(d); DestroyNow(d.o); }
			Input.EndFrame();
		}

		public static bool RunUntil(Func<bool> done, int maxFrames = 3000)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done()) return true;
				if (WWW.pending > 0) Thread.Sleep(2);
				Step();
			}
			return done();
		}

		public static void Reset()
		{
			foreach (var g in objects.Where(g => g.transform.parent == null).ToArray())
				try { DestroyNow(g); } catch (Exception e) { Debug.LogException(e); }
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); doomed.Clear();
			Time.time = 0; Time.frameCount = 0;
			Input.ResetAll();
			Application.OpenedURLs.Clear();
			ReloadScripts();
		}

		// As Unity reloads the scripts on each play: the static fields of the scripts' assemblies (closed generic bases too) go back to their first values (no instances yet; empty collections anew).
		static Dictionary<FieldInfo, object> statics;
		static void ReloadScripts()
		{
			var me = typeof(Engine).Assembly.GetName().Name;
			statics ??= AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == me) && !a.GetReferencedAssemblies().Any(r => r.Name.StartsWith("xunit")))
				.SelectMany(a => a.GetTypes()).SelectMany(t => new[] { t, t.BaseType?.Assembly == t.Assembly ? t.BaseType : null }).Where(t => t != null && !t.ContainsGenericParameters).Distinct()
				.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)).Where(f => !f.IsLiteral && !f.IsInitOnly)
				.ToDictionary(f => f, f => f.GetValue(null) is var v && (v is Object || f.DeclaringType.IsInstanceOfType(v)) ? null : v);
			foreach (var kv in statics) kv.Key.SetValue(null, kv.Value is ICollection c && c.Count == 0 && !(c is Array) ? Activator.CreateInstance(c.GetType()) : kv.Value);
		}

		internal static void Register(GameObject g) => objects.Add(g);
		internal static IEnumerable<GameObject> AllGameObjects(bool includeInactive) => objects.Where(g => !g.destroyed && (includeInactive || g.activeInHierarchy)).ToList();
		internal static IEnumerable<Object> AllObjects(bool includeInactive) => AllGameObjects(includeInactive).SelectMany(g => g.Live.Cast<Object>().Prepend(g)).ToList();

		internal static void Added(Component c)
		{
			if (c is MonoBehaviour b) { behaviours.Add(b); if (cloning == 0) Sync(b); }
		}
		internal static void Sync(Behaviour beh)
		{
			if (!(beh is MonoBehaviour b)) return;
			bool act = !b.destroyed && b.gameObject.activeInHierarchy;
			if (act && !b.awoken) { b.awoken = true; Call(b, "Awake"); act = !b.destroyed && b.gameObject.activeInHierarchy; }
			bool want = act && b.enabledFlag;
			if (want != b.isOn) { b.isOn = want; Call(b, want ? "OnEnable" : "OnDisable"); }
		}
		internal static void SyncTree(Transform t)
		{
			if (cloning > 0) return;
			foreach (var g in t.gameObject.Tree(true).ToList())
				foreach (var b in g.Live.OfType<MonoBehaviour>().ToList()) Sync(b);
		}

		internal static MethodInfo FindMethod(Type type, string name, int argc)
		{
			var key = (type, name, argc);
			if (methods.TryGetValue(key, out var m)) return m;
			for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc && !x.IsGenericMethodDefinition);
			return methods[key] = m;
		}
		static bool Call(MonoBehaviour b, string name, bool hasArg = false, object arg = null)
		{
			var m = FindMethod(b.GetType(), name, hasArg ? 1 : 0);
			if (m == null && hasArg) m = FindMethod(b.GetType(), name, 0);
			if (m == null) return false;
			try
			{
				var r = m.Invoke(b, m.GetParameters().Length == 1 ? new[] { arg } : null);
				if (r is IEnumerator e && b.gameObject.activeInHierarchy) StartCo(b, e, null);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return true;
		}
		internal static bool Send(GameObject g, string name, object value)
		{
			bool any = false;
			foreach (var b in g.Live.OfType<MonoBehaviour>().ToList()) any |= Call(b, name, value != null, value);
			return any;
		}

		internal static void SendAll(string name, object value) { foreach (var g in AllGameObjects(false)) Send(g, name, value); }

		internal static Coroutine StartCo(MonoBehaviour b, IEnumerator routine, string name)
		{
			if (routine == null) return null;
			if (!b.gameObject.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the game object '" + b.name + "' is inactive!"); return null; }
			var c = new Coroutine { owner = b, root = routine, methodName = name };
			c.stack.Push(routine);
			coroutines.Add(c);
			Tick(c);
			return c;
		}
		internal static void StopCo(MonoBehaviour b, Func<Coroutine, bool> which)
		{
			foreach (var c in coroutines) if (c.owner == (object)b && which(c)) c.done = true;
		}
		static bool Ready(Coroutine c)
		{
			if (Time.frameCount <= c.waitFrame) return false;
			switch (c.wait)
			{
				case WaitForSeconds _: return Time.time >= c.resumeAt;
				case WWW w: return w.isDone;
				case Coroutine o: return o.done;
				// Every other yielded value waits exactly one step, while Unity resumes yields
				// such as WaitForEndOfFrame or WaitForFixedUpdate at their own points in the
				// frame.
				default: return true;
			}
		}
		static void Tick(Coroutine c)
		{
			while (!c.done)
			{
				var top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); c.done = true; return; }
				if (!moved) { c.stack.Pop(); if (c.stack.Count == 0) c.done = true; continue; }
				var y = top.Current;
				if (y is IEnumerator ie) { c.stack.Push(ie); continue; }
				c.wait = y;
				c.waitFrame = Time.frameCount;
				if (y is WaitForSeconds ws) c.resumeAt = Time.time + ws.seconds;
				return;
			}
		}

		internal static void AddInvoke(MonoBehaviour b, string name, float time, float rate) => invokes.Add((b, name, Time.time + time, rate));
		internal static void CancelInvoke(MonoBehaviour b, string name) => invokes.RemoveAll(i => i.b == (object)b && (name == null || i.name == name));
		internal static bool IsInvoking(MonoBehaviour b, string name) => invokes.Any(i => i.b == (object)b && (name == null || i.name == name));

		internal static void QueueDestroy(Object o, float t) => doomed.Add((o, Time.time + t));
		internal static void DestroyNow(Object o)
		{
			// A Transform is skipped silently here, while Unity refuses to destroy one and logs an
			// error.
			if (!Object.Alive(o) || o is Transform) return;
			if (o is GameObject g)
			{
				var tree = g.Tree(true).ToList();
				var all = tree.SelectMany(x => x.Live.OfType<MonoBehaviour>()).ToList();
				foreach (var b in all) if (b.isOn) { b.isOn = false; Call(b, "OnDisable"); }
				foreach (var b in all) if (b.awoken) Call(b, "OnDestroy");
				foreach (var x in tree)
				{
					x.destroyed = true;
					foreach (var c in x.components) { c.destroyed = true; if (c is MonoBehaviour mb) behaviours.Remove(mb); }
					objects.Remove(x);
				}
				g.transform.parentT?.children.Remove(g.transform);
			}
			else if (o is Component c)
			{
				if (c is MonoBehaviour b)
				{
					if (b.isOn) { b.isOn = false; Call(b, "OnDisable"); }
					if (b.awoken) Call(b, "OnDestroy");
					behaviours.Remove(b);
				}
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			}
			else o.destroyed = true;
		}

		static readonly HashSet<Type> engineTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };
		internal static Object Clone(Object original)
		{
			if (!(original is GameObject) && !(original is Component))
			{
				var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var src = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject root;
			cloning++;
			try
			{
				root = CopyTree(src, null, map);
				foreach (var kv in map) if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map);
			}
			finally { cloning--; }
			root.name = src.name + "(Clone)";
			SyncTree(root.transform);
			return map[original];
		}
		static GameObject CopyTree(GameObject s, Transform parent, Dictionary<Object, Object> map)
		{
			var d = new GameObject(s.name, s.activeSelfFlag) { tag = s.tag };
			map[s] = d;
			foreach (var c in s.Live.ToList())
			{
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.gameObject = d;
				d.components.Add(n);
				map[c] = n;
				if (c is Behaviour cb) ((Behaviour)n).enabledFlag = cb.enabledFlag;
				Added(n);
			}
			var t = d.transform;
			t.localPosition = s.transform.localPosition; t.localRotation = s.transform.localRotation; t.localScale = s.transform.localScale;
			if (parent != null) { t.parentT = parent; parent.children.Add(t); }
			foreach (var ch in s.transform.children.ToList()) CopyTree(ch.gameObject, t, map);
			return d;
		}
		/// <summary>
		/// Copies every instance field, private ones too, except delegates and generic collections
		/// other than List, while Unity's Instantiate copies only serialized fields.
		/// </summary>
		static void CopyFields(Object s, Object d, Dictionary<Object, Object> map)
		{
			for (var t = s.GetType(); t != null && !engineTypes.Contains(t); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					var v = f.GetValue(s);
					if (v != null && !(v is Object) && !(v is string) && !(v is Array) && !(v is IList) && v.GetType().IsGenericType && v is IEnumerable) continue;
					f.SetValue(d, CopyValue(v, map));
				}
		}
		static object CopyValue(object v, Dictionary<Object, Object> map)
		{
			switch (v)
			{
				case Object o: return map.TryGetValue(o, out var n) ? n : o;
				case Array a:
					var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
					return na;
				case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
					var nl = (IList)Activator.CreateInstance(v.GetType());
					foreach (var x in l) nl.Add(CopyValue(x, map));
					return nl;
				default: return v;
			}
		}
	}
}

// Stand-in of the dfGUI library: UI root manager, input manager, event bindings, tweens, and the loader of text views.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class dfGUIManager : MonoBehaviour
{
	public Vector2 GetScreenSize() { return new Vector2(Screen.width, Screen.height); }
	// Copies the prefab under the UI root (keeping the prefab's name and its own active state), in front.
	public dfControl AddPrefab(GameObject prefab)
	{
		var go = (GameObject)UnityEngine.Object.Instantiate(prefab);
		go.transform.parent = transform;
		var control = go.GetComponent<dfControl>();
		control.BringToFront();
		return control;
	}
}

public class dfInputManager : MonoBehaviour
{
	public bool UseMouse = true;
	// The control the pointer is over; set by whoever simulates the pointer.
	public static dfControl ControlUnderMouse;
}

// A value (as a prefab copy needs its own).
public struct dfComponentMemberInfo
{
	public Component Component;
	public string MemberName;
}

// Binds a control's event (DataSource: control + event name) to a method (DataTarget: component + method name); the target is read when the event is raised.
public class dfEventBinding : MonoBehaviour
{
	public dfComponentMemberInfo DataSource, DataTarget;
	// A view's binding names its target's type: the scene's component of that type, found when the event is raised.
	public string TargetType;
	bool unbound;
	public void Bind() { unbound = false; }
	public void Unbind() { unbound = true; }
	protected Component Target
	{
		get
		{
			if (DataTarget.Component == null && TargetType != null) DataTarget.Component = (Component)FindObjectOfType(dfView.FindType(TargetType));
			return DataTarget.Component;
		}
	}
	internal virtual void Call(object[] args)
	{
		if (!unbound && Target != null) CallMethod(Target, DataTarget.MemberName, args);
	}
	// Calls the method of that name taking the longest matching prefix of args (dfGUI passes control, event args).
	internal static bool CallMethod(object target, string name, object[] args)
	{
		var m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
			.Where(x => x.Name == name && !x.IsGenericMethodDefinition).Select(x => new { x, p = x.GetParameters() })
			.Where(x => x.p.Length <= args.Length && x.p.Select((p, i) => args[i] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(args[i])).All(ok => ok))
			.OrderByDescending(x => x.p.Length).FirstOrDefault();
		if (m == null) return false;
		try { m.x.Invoke(target, args.Take(m.p.Length).ToArray()); }
		catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		return true;
	}
}

// Binds a control's value to a field of a scene component: a view's line names the event carrying the value, and the field takes it.
public class dfPropertyBinding : dfEventBinding
{
	internal override void Call(object[] args)
	{
		var f = Target.GetType().GetField(DataTarget.MemberName);
		f.SetValue(Target, Convert.ChangeType(args[1], f.FieldType));
	}
}

public delegate void TweenNotification(dfTweenComponentBase sender);

// A tween changes Member (a field or property) of its control from its value at Play to EndValue over Length seconds, on the frame loop, then finishes.
public class dfTweenComponentBase : MonoBehaviour
{
	public string TweenName = "", Member;
	public float Length = 1f;
	public bool IsPlaying;
	float elapsed;
	public event TweenNotification TweenCompleted;
	public void Play() { elapsed = 0; IsPlaying = true; Begin(); }
	public void Stop() { IsPlaying = false; }
	public void Reset() { IsPlaying = false; elapsed = 0; }
	void Update()
	{
		if (!IsPlaying) return;
		elapsed += Time.deltaTime;
		if (Member != null) Apply(Length > 0 ? elapsed / Length : 1f);
		if (elapsed < Length) return;
		IsPlaying = false;
		if (TweenCompleted != null) TweenCompleted(this);
	}
	protected virtual void Begin() { }
	protected virtual void Apply(float t) { }
	protected object Value
	{
		get { var c = GetComponent<dfControl>(); var f = c.GetType().GetField(Member); return f != null ? f.GetValue(c) : c.GetType().GetProperty(Member).GetValue(c); }
		set { var c = GetComponent<dfControl>(); var f = c.GetType().GetField(Member); if (f != null) f.SetValue(c, value); else c.GetType().GetProperty(Member).SetValue(c, value); }
	}
}
public abstract class dfTweenComponent<T> : dfTweenComponentBase
{
	public T StartValue, EndValue;
	protected override void Begin() { if (Member != null) StartValue = (T)Value; }
	protected override void Apply(float t) { Value = Lerp(StartValue, EndValue, t); }
	protected abstract T Lerp(T a, T b, float t);
}
public class dfTweenFloat : dfTweenComponent<float> { protected override float Lerp(float a, float b, float t) { return Mathf.Lerp(a, b, t); } }
public class dfTweenVector3 : dfTweenComponent<Vector3> { protected override Vector3 Lerp(Vector3 a, Vector3 b, float t) { return Vector3.Lerp(a, b, t); } }

// Loads a text view: "Name: Type" or "Name: Type = text" a line, two spaces of indent a level, the first line the root.
// Controls become child objects; any other component type is added to the enclosing control's object
// (dfEventBinding: Name is the event, "= Component.Method" its target in the scene, or "= Component.field" for a dfPropertyBinding; a tween: Name is TweenName; "= a=b; c=d" sets its fields, or a control's, e.g. "= Width=1440",
// a Vector3 written "x,y,z"; "active=false" makes the object inactive).
public static class dfView
{
	static GameObject holder;
	public static GameObject Load(string path)
	{
		// An active root under an inactive holder, as a prefab asset: its copies start active.
		if (holder == null) { holder = new GameObject("Views"); holder.SetActive(false); }
		return Build(File.ReadAllLines(path), path, holder.transform)[0];
	}

	// Builds the trees the lines describe. A first-level line makes a root: under parent, or inactive when there is none.
	public static List<GameObject> Build(IEnumerable<string> lines, string source, Transform parentOfRoots)
	{
		var roots = new List<GameObject>();
		var stack = new List<GameObject>();
		foreach (var raw in lines)
		{
			if (raw.Trim().Length == 0 || raw.TrimStart().StartsWith("#")) continue;
			int level = (raw.Length - raw.TrimStart(' ').Length) / 2;
			string line = raw.Trim(), text = null;
			int eq = line.IndexOf(" = ");
			if (eq >= 0) { text = line.Substring(eq + 3); line = line.Substring(0, eq); }
			int colon = line.LastIndexOf(':');
			string name = line.Substring(0, colon).Trim(), typeName = line.Substring(colon + 1).Trim();
			var type = FindType(typeName);
			if (type == null) throw new Exception(source + ": unknown type " + typeName);
			if (stack.Count > level) stack.RemoveRange(level, stack.Count - level);
			var parent = stack.Count > 0 ? stack[stack.Count - 1] : null;
			Component comp;
			if (parent != null && !typeof(dfControl).IsAssignableFrom(type))
			{
				comp = parent.AddComponent(type);
				if (comp is dfEventBinding) { var b = (dfEventBinding)comp; b.DataSource.Component = parent.GetComponent<dfControl>(); b.DataSource.MemberName = name; }
			}
			else
			{
				var go = new GameObject(name);
				if (parent != null) go.transform.parent = parent.transform;
				else { roots.Add(go); if (parentOfRoots != null) go.transform.parent = parentOfRoots; else go.SetActive(false); }
				comp = go.AddComponent(type);
				stack.Add(go);
			}
			if (comp is dfTweenComponentBase) ((dfTweenComponentBase)comp).TweenName = name;
			var c = comp as dfControl;
			if (c != null)
			{
				var pc = parent != null ? parent.GetComponent<dfControl>() : null;
				c.Size = pc == null ? new Vector2(Screen.width, Screen.height) : new Vector2(pc.Width, 40);
				if (parent != null) c.ZOrder = parent.transform.childCount - 1;
			}
			if (text == null) continue;
			if (comp is dfEventBinding && !text.Contains("=")) { var b = (dfEventBinding)comp; b.TargetType = text.Substring(0, text.LastIndexOf('.')); b.DataTarget.MemberName = text.Substring(text.LastIndexOf('.') + 1); }
			else if (c == null || text.Contains("=")) foreach (var kv in text.Split(';').Select(s => s.Split('=')).Where(s => s.Length == 2)) SetMember(comp, kv[0].Trim(), kv[1].Trim());
			else if (c is dfDropdown) ((dfDropdown)c).Items = text.Split('|');
			else if (c is dfSprite) ((dfSprite)c).SpriteName = text;
			else c.Text = text;
		}
		return roots;
	}
	public static Type FindType(string name)
	{
		return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
			.FirstOrDefault(t => (t.FullName == name || t.Name == name) && typeof(Component).IsAssignableFrom(t));
	}
	static void SetMember(object o, string name, string value)
	{
		if (name == "active") { ((Component)o).gameObject.SetActive(bool.Parse(value)); return; }
		var f = o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		var p = f == null ? o.GetType().GetProperty(name) : null;
		var t = f != null ? f.FieldType : p.PropertyType;
		object v = t.IsEnum ? Enum.Parse(t, value) : t == typeof(Vector3) ? Vector3Of(value) : Convert.ChangeType(value, t, System.Globalization.CultureInfo.InvariantCulture);
		if (f != null) f.SetValue(o, v); else p.SetValue(o, v);
	}
	// "x,y,z"
	static Vector3 Vector3Of(string value)
	{
		var n = value.Split(',').Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
		return new Vector3(n[0], n[1], n[2]);
	}
}

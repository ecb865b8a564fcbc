// Replacement of the JSONObject library: the parsed tree SDImporter reads (type, keys/list, n, str, key indexer), over System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	public List<JSONObject> list;
	public List<string> keys;
	public string str;
	public float n;
	string raw = "null";

	/// <summary>
	/// maxDepth, storeExcessLevels and strict are ignored here, and text that is not JSON leaves a
	/// NULL object.
	/// </summary>
	public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
	{
		try { using (var doc = JsonDocument.Parse(str)) Fill(doc.RootElement); }
		catch (JsonException) { }
	}

	JSONObject(JsonElement e) { Fill(e); }

	void Fill(JsonElement e)
	{
		raw = e.GetRawText();
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				type = Type.OBJECT; list = new List<JSONObject>(); keys = new List<string>();
				foreach (var p in e.EnumerateObject()) { keys.Add(p.Name); list.Add(new JSONObject(p.Value)); }
				break;
			case JsonValueKind.Array:
				type = Type.ARRAY; list = new List<JSONObject>();
				foreach (var v in e.EnumerateArray()) list.Add(new JSONObject(v));
				break;
			case JsonValueKind.String: type = Type.STRING; str = e.GetString(); break;
			case JsonValueKind.Number: type = Type.NUMBER; n = (float)e.GetDouble(); break;
			case JsonValueKind.True: case JsonValueKind.False: type = Type.BOOL; break;
		}
	}

	public JSONObject this[string key]
	{
		get { int i = keys == null ? -1 : keys.IndexOf(key); return i < 0 ? null : list[i]; }
	}

	public static implicit operator bool(JSONObject o) { return (object)o != null; }

	public override string ToString() { return raw; }
}

// Stand-in of the dfGUI library: the kinds of controls (values kept, nothing drawn; pictures downloaded through WWW).
using System.Collections;
using UnityEngine;

public class dfFont
{
	public dfFontRenderer ObtainRenderer() { return new dfFontRenderer(); }
}
public class dfFontRenderer
{
	/// <summary>
	/// Width is always 10 per character and height always 20 in this stub, whatever the font or
	/// TextScale; the real dfGUI renderer measures the text with the font's glyphs.
	/// </summary>
	public Vector2 MeasureString(string text) { return new Vector2((text ?? "").Length * 10f, 20f); }
}

public class dfPanel : dfControl { }

public class dfLabel : dfControl
{
	dfFont font;
	public dfFont Font { get { return font ?? (font = new dfFont()); } set { font = value; } }
	public float TextScale = 1f;
	public string BackgroundSprite;
}

public class dfRichTextLabel : dfLabel { }

public class dfButton : dfControl { }

public class dfTextbox : dfControl { }

public class dfCheckbox : dfControl
{
	bool isChecked;
	public event PropertyChangedEventHandler<bool> CheckChanged;
	public bool IsChecked
	{
		get { return isChecked; }
		set { if (value == isChecked) return; isChecked = value; Raise("CheckChanged", CheckChanged, value); }
	}
	public void DoCheck(bool value) { if (IsUsable) IsChecked = value; }
	// A click toggles the box after the click handlers have run.
	public override dfMouseEventArgs DoClick() { var a = base.DoClick(); if (IsUsable) IsChecked = !IsChecked; return a; }
}

public class dfScrollPanel : dfControl
{
	Vector2 scrollPosition;
	public enum LayoutDirection { Horizontal, Vertical }
	public LayoutDirection FlowDirection;
	public bool AutoLayout = true, WrapLayout;
	public RectOffset ScrollPadding = new RectOffset();
	public event PropertyChangedEventHandler<Vector2> ScrollPositionChanged;
	public Vector2 ScrollPosition
	{
		get { return scrollPosition; }
		set { if (value == scrollPosition) return; scrollPosition = value; Raise("ScrollPositionChanged", ScrollPositionChanged, value); }
	}
	public void ScrollIntoView(dfControl control) { ScrollPosition = control.RelativePosition; }
	public void Reset() { ScrollPosition = Vector2.zero; }
	public void DoScroll(Vector2 position) { ScrollPosition = position; }
}

public class dfSprite : dfControl
{
	public string SpriteName;
}
public class dfSlicedSprite : dfSprite { }

public class dfTextureSprite : dfControl
{
	public Texture Texture;
	Material material;
	// The sprite's material, drawing its texture.
	public Material Material { get { if (material == null) material = new Material(null); material.mainTexture = Texture; return material; } set { material = value; } }
}

public class dfWebSprite : dfTextureSprite
{
	string url, fetched;
	public Texture2D LoadingImage;
	// Set while inactive, the download starts when the sprite becomes active.
	public string URL
	{
		get { return url; }
		set { if (value == url) return; url = value; OnEnable(); }
	}
	void OnEnable() { if (!string.IsNullOrEmpty(url) && url != fetched && gameObject.activeInHierarchy) StartCoroutine(download(url)); }
	IEnumerator download(string u)
	{
		fetched = u;
		if (LoadingImage != null) Texture = LoadingImage;
		var www = new WWW(u);
		yield return www;
		if (u != url) yield break;
		Texture = string.IsNullOrEmpty(www.error) ? www.texture : null;
	}
}

public class dfDropdown : dfControl
{
	int selectedIndex = -1;
	public string[] Items = new string[0];
	public event PropertyChangedEventHandler<int> SelectedIndexChanged;
	public int SelectedIndex
	{
		get { return selectedIndex; }
		set { if (value == selectedIndex) return; selectedIndex = value; Raise("SelectedIndexChanged", SelectedIndexChanged, value); }
	}
	public string SelectedValue
	{
		get { return selectedIndex >= 0 && selectedIndex < Items.Length ? Items[selectedIndex] : null; }
		set { SelectedIndex = System.Array.IndexOf(Items, value); }
	}
	public void DoSelect(int index) { if (IsUsable) SelectedIndex = index; }
}

public class dfSlider : dfControl
{
	float value;
	public event PropertyChangedEventHandler<float> ValueChanged;
	public float Value
	{
		get { return value; }
		set { if (value == this.value) return; this.value = value; Raise("ValueChanged", ValueChanged, value); }
	}
	public void DoValueChanged(float v) { if (IsUsable) Value = v; }
}

public class dfProgressBar : dfControl
{
	public float Value;
}

public class dfDragHandle : dfControl { }

// Replacement of the file browser assets: FileBrowser (a field type only) and UniFileBrowser, whose pick is fed with UniFileBrowser.Pick(path).
using System;

public class FileBrowser
{
}

public class UniFileBrowser
{
	public static readonly UniFileBrowser use = new UniFileBrowser();
	Action<string> pending;

	public void OpenFileWindow(Action<string> onSelected) { pending = onSelected; }

	public static bool Pick(string path)
	{
		var cb = use.pending;
		use.pending = null;
		if (cb == null) return false;
		if (path != null) cb(path);
		return true;
	}
}

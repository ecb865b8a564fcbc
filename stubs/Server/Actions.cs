// Replacement of the IXNOTOR web service: one handler per "<service>/<action>" the client sends, on the in-memory store.
using System.Globalization;
using Rec = System.Collections.Generic.Dictionary<string, object>;

namespace IxnoServer;

public partial class WebServer
{
	static Func<Ctx, object> U(Func<Ctx, object> f) => x => x.Me == null ? Err("ERROR_notconnected") : f(x);
	static bool Mine(Rec r, Ctx x, string key = "userdoi") => x.Me != null && (S(r, key) == x.MeId || S(x.Me, "flagadmin") == "1");

	/// <summary>Runs f on the record named by the request field idf, when the session user owns it.</summary>
	Func<Ctx, object> Own(string kind, string key, string idf, string owner, Func<Ctx, Rec, object> f, string unknown = "nok") => U(x =>
	{
		if (x.Get(idf) == "") return Err(kind == "geosounds" ? "ERROR_empty_geosounddoi" : "nok");
		var r = Find(kind, key, x.Get(idf));
		return r == null ? Err(kind == "geosounds" ? "ERROR_unknown_geosound" : unknown) : !Mine(r, x, owner) ? Err("nok") : f(x, r);
	});
	Func<Ctx, object> OwnG(Func<Ctx, Rec, object> f) => Own("geosounds", "geosound_doi", "geosounddoi", "userdoi", f);
	Func<Ctx, object> OwnC(Func<Ctx, Rec, object> f) => Own("soundcourses", "soundcourse_doi", "soundcoursedoi", "userdoi", f);
	Func<Ctx, object> OwnCh(string idf, Func<Ctx, Rec, object> f) => Own("channels", "channel_doi", idf, "channel_ownerdoi", f);

	// ---- output helpers ----
	Rec Owned(Rec r)
	{
		var o = new Rec(r); var u = Find("users", "userdoi", S(r, "userdoi"));
		foreach (var k in new[] { "firstname", "lastname", "email" }) o[k] = S(u, k);
		return o;
	}
	Rec Geo(Rec g, Ctx x)
	{
		var o = Owned(g); string d = S(g, "geosound_doi"), me = x.MeId;
		if (me == "") return o;
		var fav = L("favorites").FirstOrDefault(f => S(f, "userdoi") == me && S(f, "geosound_doi") == d);
		if (fav != null) o["favorites_doi"] = fav["favorites_doi"];
		o["geosound_mute"] = L("mutes").Any(m => S(m, "userdoi") == me && (S(m, "doi") == d || S(m, "doi") == S(g, "userdoi")
			|| L("courselinks").Any(c => S(c, "geosound_doi") == d && S(c, "soundcourse_doi") == S(m, "doi")))) ? "1" : "0";
		var sh = L("shares").FirstOrDefault(s => S(s, "geosound_doi") == d && (S(s, "touserdoi") == me || S(s, "fromuserdoi") == me));
		return sh == null ? o : ShareFields(o, sh, me);
	}
	Rec ShareFields(Rec o, Rec sh, string me)
	{
		bool fromMe = S(sh, "fromuserdoi") == me;
		var other = Find("users", "userdoi", S(sh, fromMe ? "touserdoi" : "fromuserdoi"));
		o["sharedfromme"] = fromMe ? "1" : "0"; o["sharedwithme"] = fromMe ? "0" : "1"; o["pending"] = S(sh, "pending");
		o["sharedwith_userdoi"] = S(other, "userdoi"); o["sharedwith_firstname"] = S(other, "firstname");
		o["sharedwith_lastname"] = S(other, "lastname"); o["sharedwith_email"] = other == null ? S(sh, "toemail") : S(other, "email");
		return o;
	}

	/// <summary>List reply with nbItem, the page of items and the paging info (itemperpage 0 = all).</summary>
	static Rec Page(Ctx x, string key, IEnumerable<Rec> items)
	{
		var all = items.ToList();
		string ob = x.Get("control[orderby]"), sf = x.Get("control[searchfor]");
		if (sf != "") all = all.Where(r => r.Any(k => (k.Key.Contains("title") || k.Key.Contains("description") || k.Key.Contains("name") || k.Key.Contains("author"))
			&& k.Value is string s && s.Contains(sf, StringComparison.OrdinalIgnoreCase))).ToList();
		if (ob != "")
		{
			all = all.OrderBy(r => r.TryGetValue(ob, out var v) ? v : "", Comparer<object>.Create(Cmp)).ToList();
			string dir = x.Has("control[direction]") ? x.Get("control[direction]") : ob.Contains("date") ? "DESC" : "ASC";
			if (dir.Equals("DESC", StringComparison.OrdinalIgnoreCase)) all.Reverse();
		}
		int per = x.I("control[itemperpage]"), page = Math.Max(1, x.I("control[page]"));
		var shown = per > 0 ? all.Skip((page - 1) * per).Take(per).ToList() : all;
		int pages = per > 0 ? (all.Count + per - 1) / per : all.Count > 0 ? 1 : 0;
		return Ok(("nbItem", (long)shown.Count), (key, shown), ("info", new Rec { ["currentpage"] = page, ["nbitem"] = all.Count, ["nbpage"] = pages }));
	}
	static int Cmp(object a, object b) => a is string || b is string
		? string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)
		: Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
	static Rec List(string key, IEnumerable<Rec> items) { var l = items.ToList(); return Ok(("nbItem", (long)l.Count), (key, l)); }

	// ---- geosound selection ----
	IEnumerable<Rec> Geos(Ctx x)
	{
		string wl = x.Get("control[wlDoi]");
		return L("geosounds").Where(g => (wl == "" || S(g, "_wlDoi") == "" || S(g, "_wlDoi") == wl) && InArea(g, x));
	}
	static bool Visible(Rec g, Ctx x) => S(g, "geosound_published") == "1" || Mine(g, x);
	bool Linked(string ch, string gd) => L("chanlinks").Any(l => S(l, "channel_doi") == ch && S(l, "geosound_doi") == gd);
	static bool InArea(Rec g, Ctx x)
	{
		double la = N(g, "latitude"), lo = N(g, "longitude");
		if (x.Get("control[locationmode]") == "1") return Dist(la, lo, x.D("control[latitude]"), x.D("control[longitude]")) <= x.D("control[radius]");
		if (!x.Has("control[latitude_topleft]")) return true;
		var lats = new[] { "topleft", "topright", "bottomright", "bottomleft" }.Select(c => x.D("control[latitude_" + c + "]")).ToArray();
		var lons = new[] { "topleft", "topright", "bottomright", "bottomleft" }.Select(c => x.D("control[longitude_" + c + "]")).ToArray();
		return la >= lats.Min() && la <= lats.Max() && lo >= lons.Min() && lo <= lons.Max();
	}
	static double Dist(double a1, double o1, double a2, double o2)
	{
		double r = Math.PI / 180, dl = (a2 - a1) * r, dn = (o2 - o1) * r;
		double h = Math.Sin(dl / 2) * Math.Sin(dl / 2) + Math.Cos(a1 * r) * Math.Cos(a2 * r) * Math.Sin(dn / 2) * Math.Sin(dn / 2);
		return 6371000 * 2 * Math.Atan2(Math.Sqrt(h), Math.Sqrt(1 - h));
	}
	Rec GeoPage(Ctx x, IEnumerable<Rec> l) => Page(x, "geosounds", l.ToList().Select(g => Geo(g, x)));
	IEnumerable<(Rec g, Rec s)> Shares(Ctx x, Func<Rec, bool> f) => L("shares").Where(f)
		.Select(s => (g: Find("geosounds", "geosound_doi", S(s, "geosound_doi")), s)).Where(p => p.g != null);
	static double WavSeconds(byte[] b) => b.Length > 44 && b[0] == 'R' && b[8] == 'W' && BitConverter.ToInt32(b, 28) > 0 ? (b.Length - 44) / (double)BitConverter.ToInt32(b, 28) : 0;

	Rec Params(Rec u)
	{
		string me = S(u, "userdoi");
		long P(string k, long d) => u.ContainsKey("_" + k) ? (long)N(u, "_" + k) : d;
		return new Rec
		{
			["maxCacheSize"] = P("maxCacheSize", 500), ["maxChannel"] = P("maxChannel", 1), ["maxContact"] = P("maxContact", 100), ["maxSoundDuration"] = P("maxSoundDuration", 3600),
			["totalChannel"] = L("channels").Count(c => S(c, "channel_ownerdoi") == me), ["totalContact"] = L("contacts").Count(c => S(c, "userdoi") == me),
			["totalSoundDuration"] = (long)L("geosounds").Where(g => S(g, "userdoi") == me).Sum(g => N(g, "geosound_duration")),
			["historyOnOff"] = u.ContainsKey("_historyOnOff") ? S(u, "_historyOnOff") : "1", ["locationOnOff"] = u.ContainsKey("_locationOnOff") ? S(u, "_locationOnOff") : "0"
		};
	}
	void Link(string kind, Rec r, params string[] keys) { if (!L(kind).Any(l => keys.All(k => S(l, k) == S(r, k)))) L(kind).Add(r); }
	void Unlink(string kind, string k1, string v1, string k2 = null, string v2 = null) => L(kind).RemoveAll(l => S(l, k1) == v1 && (k2 == null || S(l, k2) == v2));
	void AddContact(string a, string b) => Link("contacts", new Rec { ["userdoi"] = a, ["linkeduserdoi"] = b }, "userdoi", "linkeduserdoi");
	Rec Channel(Ctx x, string title, Rec c)
	{
		foreach (var (k, f) in new[] { ("channel_subtitle", "data[subtitle]"), ("channel_description", "data[description]") }) if (x.Has(f)) c[k] = x.Get(f);
		if (x.Has("data[title]")) c["channel_title"] = c["channel_maintitle"] = title;
		if (x.Has("data[latitude]")) c["channel_latitude"] = x.D("data[latitude]");
		if (x.Has("data[longitude]")) c["channel_longitude"] = x.D("data[longitude]");
		if (x.Has("data[published]")) c["channel_published"] = x.F("data[published]");
		return c;
	}
	IEnumerable<Rec> Chans(Ctx x)
	{
		string wl = x.Get("control[wlDoi]");
		return L("channels").Where(c => (wl == "" || S(c, "channel_wlDoi") == wl) && (S(c, "channel_published") == "1" || (x.Get("control[ownermode]") != "0" && Mine(c, x, "channel_ownerdoi"))));
	}
	bool HasRights(Rec c, Ctx x) => c != null && (Mine(c, x, "channel_ownerdoi") || (x.Me != null && S(c, "_open") == "1"));
	IEnumerable<Rec> CourseGeos(string sc) => L("courselinks").Where(l => S(l, "soundcourse_doi") == sc).OrderBy(l => N(l, "geosoundrank"))
		.Select(l => (l, g: Find("geosounds", "geosound_doi", S(l, "geosound_doi")))).Where(p => p.g != null).Select(p => new Rec(p.g) { ["geosoundrank"] = (long)N(p.l, "geosoundrank") });

	void InitActions()
	{
		// ---- login.php ----
		A["login/login"] = x =>
		{
			if (x.Get("login") == "") return Err("ERROR_empty_login");
			var u = L("users").FirstOrDefault(r => S(r, "_login") == x.Get("login") && S(r, "_password") == x.Get("password"));
			if (u == null) return Err("ERROR_wronglogin");
			u["nbvisit"] = (long)N(u, "nbvisit") + 1; u["lastaccess"] = Now;
			x.Sid = Guid.NewGuid().ToString("N"); x.NewSession = true; sessions[x.Sid] = S(u, "userdoi");
			return new Rec(u) { ["error"] = "ok" };
		};
		A["login/logout"] = x => { sessions.Remove(x.Sid); return Ok(); };
		A["login/lostpassword"] = x =>
		{
			if (!x.Get("email").Contains('@')) return Err("ERROR_invalid_email");
			var u = L("users").FirstOrDefault(r => S(r, "email").Equals(x.Get("email"), StringComparison.OrdinalIgnoreCase));
			if (u == null) return Err("ERROR_unknown_user");
			L("mails").Add(new Rec { ["to"] = S(u, "email"), ["subject"] = "lostpassword", ["date"] = Now });
			return Ok();
		};
		A["login/updateLoginPassword"] = U(x =>
		{
			string login = x.Get("login"), np = x.Get("newpassword");
			if (login == "") return Err("ERROR_empty_login");
			if (S(x.Me, "_password") != x.Get("oldpassword")) return Err("ERROR_oldpassword");
			if (np != x.Get("confnewpassword")) return Err("ERROR_notequal_password");
			if (L("users").Any(r => r != x.Me && S(r, "_login") == login)) return Err("ERROR_login_alreadyused");
			x.Me["_login"] = login; if (np != "") x.Me["_password"] = np;
			return Ok();
		});

		// ---- userprofile.php ----
		A["userprofile/getUserProfile"] = U(x => Ok(("nbItem", 1L), ("userprofiles", new List<Rec> { x.Me })));
		A["userprofile/getUserContact"] = x =>
		{
			if (x.Get("userdoi") == "") return Err("ERROR_empty_userdoi");
			var u = Find("users", "userdoi", x.Get("userdoi"));
			return u == null ? Err("ERROR_unknown_user") : Ok(("nbItem", 1L), ("userprofiles", new List<Rec> { u }));
		};
		A["userprofile/updateUserProfile"] = U(x =>
		{
			if (x.Has("data[email]") && !x.Get("data[email]").Contains('@')) return Err("ERROR_invalid_email");
			foreach (var k in new[] { "firstname", "lastname", "email", "company", "information" }) if (x.Has("data[" + k + "]")) x.Me[k] = x.Get("data[" + k + "]");
			return Ok();
		});
		A["userprofile/updateUserProfileAvatar"] = U(x =>
		{
			if (x.Upload == null) return Err("ERROR_invalid_imageselected");
			x.Me["avatarfilename"] = x.Me["thumbavatarfilename"] = Save(x.MeId, x.Upload, x.UploadName, ".png");
			return Ok(("avatarfilename", x.Me["avatarfilename"]), ("thumbavatarfilename", x.Me["thumbavatarfilename"]));
		});
		A["userprofile/deleteUserProfileAvatar"] = U(x => { x.Me["avatarfilename"] = x.Me["thumbavatarfilename"] = ""; return Ok(); });
		A["geosound/deleteUserProfileAvatar"] = A["userprofile/deleteUserProfileAvatar"];
		A["userprofile/createSubscriptionRequest"] = x =>
		{
			string email = x.Get("data[email]"), login = x.Get("data[login]");
			bool pro = x.Get("data[flagpro]") == "1";
			if (x.Get("data[lastname]") == "") return Err("ERROR_empty_lastname");
			if (x.Get("data[firstname]") == "") return Err("ERROR_empty_firstname");
			if (!email.Contains('@')) return Err("ERROR_invalid_email");
			if (email != x.Get("data[confemail]")) return Err("ERROR_notequal_email");
			if (L("users").Any(u => S(u, "email").Equals(email, StringComparison.OrdinalIgnoreCase))) return Err("ERROR_user_alreadyregistred");
			if (L("requests").Any(u => S(u, "email").Equals(email, StringComparison.OrdinalIgnoreCase))) return Err("ERROR_request_alreadysent");
			var req = new Rec { ["firstname"] = x.Get("data[firstname]"), ["lastname"] = x.Get("data[lastname]"), ["email"] = email, ["company"] = x.Get("data[company]"), ["information"] = x.Get("data[information]"), ["flagpro"] = pro ? "1" : "0", ["date"] = Now };
			if (pro) { if (x.Get("data[company]") == "") return Err("ERROR_empty_company"); L("requests").Add(req); return Ok(); }
			if (login == "") return Err("ERROR_empty_login");
			if (x.Get("data[password]") == "") return Err("ERROR_empty_password");
			if (x.Get("data[password]") != x.Get("data[confpassword]")) return Err("ERROR_notequal_password");
			if (L("users").Any(u => S(u, "_login") == login)) return Err("ERROR_login_alreadyused");
			string doi = Id("u");
			L("users").Add(new Rec(req) { ["userdoi"] = doi, ["userprofile_doi"] = "up" + doi, ["_login"] = login, ["_password"] = x.Get("data[password]"), ["information"] = "",
				["avatarfilename"] = "", ["thumbavatarfilename"] = "", ["nbvisit"] = 0L, ["lastaccess"] = "", ["userType"] = "Part", ["flagadmin"] = 0L });
			return Ok();
		};

		// ---- cgu.php ----
		A["cgu/getUserCguStatus"] = U(x => Ok(("status", (long)N(x.Me, "_cgu_" + x.Get("control[version]")))));
		A["cgu/setUserCguStatus"] = U(x =>
		{
			if (x.Get("control[status]") is not ("1" or "2")) return Err("ERROR_wrongstatus");
			x.Me["_cgu_" + x.Get("control[version]")] = (long)x.I("control[status]");
			return Ok();
		});

		// ---- geosound.php: lists ----
		A["geosound/listGeoSound"] = x =>
		{
			string c = x.Get("control[channeldoi]");
			return GeoPage(x, c is "" or "Public" ? Geos(x).Where(g => S(g, "geosound_published") == "1")
				: c == "Private" ? Geos(x).Where(g => Mine(g, x)) : Geos(x).Where(g => Linked(c, S(g, "geosound_doi")) && Visible(g, x)));
		};
		A["geosound/listPublicGeoSound"] = x =>
		{
			string c = x.Get("control[channeldoi]");
			return GeoPage(x, Geos(x).Where(g => S(g, "geosound_published") == "1" && (c is "" or "Public" or "Private" || Linked(c, S(g, "geosound_doi")))));
		};
		A["geosound/listUserGeoSound"] = U(x => GeoPage(x, Geos(x).Where(g => S(g, "userdoi") == x.MeId)));
		A["geosound/listSharedGeoSoundWithMe"] = U(x => GeoPage(x, Geos(x).Where(g => L("shares").Any(s =>
			S(s, "geosound_doi") == S(g, "geosound_doi") && S(s, "touserdoi") == x.MeId && S(s, "pending") == "0"))));
		A["geosound/listAllSharedGeoSound"] = U(x => Page(x, "geosounds",
			Shares(x, s => S(s, "touserdoi") == x.MeId || S(s, "fromuserdoi") == x.MeId).Select(p => ShareFields(Geo(p.g, x), p.s, x.MeId))));
		A["geosound/listPendingSharedGeoSoundWithMe"] = U(x => Page(x, "geosounds",
			Shares(x, s => S(s, "touserdoi") == x.MeId && S(s, "pending") == "1").Select(p => ShareFields(Geo(p.g, x), p.s, x.MeId))));
		A["geosound/listGeoSoundInArea"] = x => GeoPage(x, Geos(x).Where(g => x.Get("control[onlypro]") == "1"
			? S(g, "geosound_published") == "1" && S(Find("users", "userdoi", S(g, "userdoi")), "userType").Equals("pro", StringComparison.OrdinalIgnoreCase)
			: x.Has("control[channeldoi]") ? Linked(x.Get("control[channeldoi]"), S(g, "geosound_doi")) && Visible(g, x) : Visible(g, x)));
		A["geosound/getGeoSound"] = x =>
		{
			var g = Find("geosounds", "geosound_doi", x.Get("geosounddoi"));
			return g == null ? Err(x.Get("geosounddoi") == "" ? "ERROR_empty_geosounddoi" : "ERROR_unknown_geosound") : GeoPage(x, new[] { g });
		};

		// ---- geosound.php: create / update ----
		A["geosound/createGeoSound"] = U(x =>
		{
			if (x.Get("data[geosound_title]") == "") return Err("ERROR_empty_title");
			string doi = Id("gs");
			var g = new Rec
			{
				["geosound_doi"] = doi, ["geosound_creationdate"] = Now, ["geosound_color"] = "", ["geosound_date"] = "", ["geosound_url"] = "", ["geosound_urlprovider"] = "",
				["geosound_picture"] = "", ["geosound_thumbpicture"] = "", ["geosound_synchro"] = "0", ["geosound_soundfile"] = "", ["geosound_soundfilename"] = "",
				["soundfilesource"] = "", ["externalsound"] = "0", ["geosound_duration"] = 0.0, ["geosound_volume"] = 1.0, ["geosound_streamlive"] = "0", ["geosound_streamurl"] = "",
				["geosound_published"] = "0", ["geosound_borne"] = "0", ["geosound_insitu"] = "0", ["geosound_ambient"] = "0", ["geosound_once"] = "0",
				["geosound_information"] = "0", ["geosound_rank"] = 0L, ["geosound_nbview"] = 0L, ["userdoi"] = x.MeId, ["_wlDoi"] = x.Get("data[geosound_wlDoi]"), ["_nbplay"] = 0L
			};
			foreach (var k in new[] { "title", "author", "curator", "description", "type", "class" }) g["geosound_" + k] = x.Get("data[geosound_" + k + "]");
			foreach (var k in new[] { "latitude", "longitude", "radius" }) g[k] = x.D("data[" + k + "]");
			L("geosounds").Add(g);
			return Ok(("geosound_doi", doi));
		});
		A["geosound/updateGeoSound"] = OwnG((x, g) =>
		{
			if (x.Has("data[geosound_title]") && x.Get("data[geosound_title]") == "") return Err("ERROR_empty_title");
			foreach (var k in new[] { "title", "author", "curator", "description", "type", "class", "soundfilename" }) if (x.Has("data[geosound_" + k + "]")) g["geosound_" + k] = x.Get("data[geosound_" + k + "]");
			foreach (var k in new[] { "latitude", "longitude", "radius" }) if (x.Has("data[" + k + "]")) g[k] = x.D("data[" + k + "]");
			return Ok();
		});
		A["geosound/updateGeoSoundCoordinates"] = OwnG((x, g) => { foreach (var k in new[] { "latitude", "longitude", "radius" }) if (x.Has("data[" + k + "]")) g[k] = x.D("data[" + k + "]"); return Ok(); });
		A["geosound/deleteGeoSound"] = OwnG((x, g) =>
		{
			string d = S(g, "geosound_doi");
			L("geosounds").Remove(g);
			foreach (var k in new[] { "chanlinks", "courselinks", "favorites", "history", "shares", "pictures" }) Unlink(k, "geosound_doi", d);
			return Ok();
		});
		A["geosound/setGeoSoundVolume"] = OwnG((x, g) => { g["geosound_volume"] = x.D("volume"); return Ok(); });
		A["geosound/setGeoSoundPublished"] = OwnG((x, g) => { g["geosound_published"] = x.F("published"); return Ok(); });
		A["geosound/setGeoSoundBorne"] = OwnG((x, g) => { g["geosound_borne"] = x.F("borne"); return Ok(); });
		A["geosound/setGeoSoundInSitu"] = OwnG((x, g) => { g["geosound_insitu"] = x.F("insitu"); return Ok(); });
		Func<Ctx, object> Inc(string field, long max) => x =>
		{
			var g = Find("geosounds", "geosound_doi", x.Get("geosounddoi"));
			if (g == null) return Err("ERROR_unknown_geosound");
			g[field] = Math.Min(max, (long)N(g, field) + 1);
			return Ok();
		};
		A["geosound/incGeoSoundView"] = Inc("geosound_nbview", int.MaxValue);
		A["geosound/incGeoSoundPlay"] = Inc("_nbplay", long.MaxValue);

		// ---- geosound.php: sound resource and picture ----
		A["geosound/updateGeoSoundSoundFile"] = OwnG((x, g) =>
		{
			if (x.Upload == null || x.Upload.Length == 0) return Err("ERROR_notfound_sound");
			string url = Save(S(g, "geosound_doi"), x.Upload, x.UploadName, ".mp3");
			string name = x.Get("soundfilename") != "" ? x.Get("soundfilename") : Path.GetFileNameWithoutExtension(x.UploadName.Replace('\\', '/'));
			double secs = WavSeconds(x.Upload);
			g["geosound_soundfile"] = url; g["geosound_soundfilename"] = name; g["soundfilesource"] = ""; g["externalsound"] = "0"; g["geosound_duration"] = secs;
			if (x.Get("geosound_type") != "") g["geosound_type"] = x.Get("geosound_type");
			L("sounds").Add(new Rec { ["sound_doi"] = Id("snd"), ["userdoi"] = x.MeId, ["sound_soundfile"] = url, ["sound_soundfilename"] = name,
				["sound_soundfilesource"] = "", ["sound_externalsound"] = "0", ["sound_duration"] = secs, ["sound_creationdate"] = Now });
			return Ok(("geosound_soundfile", url), ("geosound_soundfilename", name), ("geosound_type", g["geosound_type"]));
		});
		A["geosound/updateGeoSoundSoundFileFromLibrary"] = OwnG((x, g) =>
		{
			var s = L("sounds").FirstOrDefault(r => S(r, "sound_doi") == x.Get("sounddoi") && S(r, "userdoi") == x.MeId);
			if (s == null) return Err("ERROR_notfound_sound");
			g["geosound_soundfile"] = s["sound_soundfile"]; g["geosound_soundfilename"] = s["sound_soundfilename"]; g["geosound_duration"] = s["sound_duration"];
			g["soundfilesource"] = s["sound_soundfilesource"]; g["externalsound"] = s["sound_externalsound"];
			if (x.Get("geosound_type") != "") g["geosound_type"] = x.Get("geosound_type");
			return Ok(("geosound_soundfile", g["geosound_soundfile"]), ("geosound_soundfilename", g["geosound_soundfilename"]), ("geosound_type", g["geosound_type"]));
		});
		A["geosound/checkSoundCloudFile"] = x =>
		{
			string url = x.Get("url");
			if (url == "") return Err("ERROR_empty_url");
			if (!Uri.TryCreate(url, UriKind.Absolute, out var u) || !u.Scheme.StartsWith("http")) return Err("ERROR_notfound_sound");
			string t = Path.GetFileNameWithoutExtension(Uri.UnescapeDataString(u.AbsolutePath.TrimEnd('/')));
			return Ok(("stream_title", t == "" ? u.Host : t.Replace('-', ' ').Replace('_', ' ')));
		};
		A["geosound/updateSoundCloudFile"] = OwnG((x, g) =>
		{
			if (x.Get("url") == "") return Err("ERROR_empty_url");
			g["geosound_soundfile"] = g["soundfilesource"] = x.Get("url"); g["geosound_soundfilename"] = x.Get("soundfilename"); g["externalsound"] = "1";
			if (x.Get("geosound_type") != "") g["geosound_type"] = x.Get("geosound_type");
			return Ok(("geosound_soundfile", g["geosound_soundfile"]), ("geosound_soundfilename", g["geosound_soundfilename"]), ("soundfilesource", g["soundfilesource"]), ("geosound_type", g["geosound_type"]));
		});
		A["geosound/updateGeoSoundPicture"] = U(x =>
		{
			string d = x.Get("geosounddoi");
			var r = Find("geosounds", "geosound_doi", d); string p = "geosound_";
			if (r == null) return Err(d == "" ? "ERROR_empty_geosounddoi" : "ERROR_unknown_geosound");
			if (!Mine(r, x)) return Err("nok");
			if (x.Upload == null) return Err("ERROR_invalid_imageselected");
			r[p + "picture"] = r[p + "thumbpicture"] = Save(d, x.Upload, x.UploadName, ".png");
			return Ok((p + "picture", r[p + "picture"]), (p + "thumbpicture", r[p + "thumbpicture"]));
		});
		A["geosound/getGeoSoundPicture"] = x => Img(S(Find("geosounds", "geosound_doi", x.Get("geosounddoi")), "geosound_picture"));
		A["geosoundpicture/getGeoSoundPicture"] = x => Img(S(Find("pictures", "picture_doi", x.Get("picturedoi")), "_file"));
		A["geosoundpicture/listGeoSoundPicture"] = x => List("pictures", L("pictures").Where(p => S(p, "geosound_doi") == x.Get("geosounddoi")));

		// ---- geosound.php: sharing ----
		A["geosound/shareGeoSound"] = OwnG((x, g) =>
		{
			var to = x.P.Where(k => k.Key.StartsWith("touserdoi[")).Select(k => (doi: k.Value, mail: "")).ToList();
			foreach (var m in x.Get("touseremail").Split(new[] { ',', ';', ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (!m.Contains('@')) return Err("ERROR_invalid_email");
				to.Add((S(L("users").FirstOrDefault(u => S(u, "email").Equals(m, StringComparison.OrdinalIgnoreCase)), "userdoi"), m));
			}
			if (to.Count == 0) return Err("ERROR_empty_recipients");
			if (to.Any(t => t.doi != "" && Find("users", "userdoi", t.doi) == null)) return Err("ERROR_unknown_user");
			foreach (var t in to.Where(t => t.doi != x.MeId))
				Link("shares", new Rec { ["geosound_doi"] = S(g, "geosound_doi"), ["fromuserdoi"] = x.MeId, ["touserdoi"] = t.doi, ["toemail"] = t.mail, ["date"] = Now,
					["pending"] = t.doi != "" && L("contacts").Any(c => S(c, "userdoi") == t.doi && S(c, "linkeduserdoi") == x.MeId) ? "0" : "1" },
					"geosound_doi", "touserdoi", "toemail");
			return Ok();
		});
		A["geosound/acceptSharedGeoSound"] = U(x =>
		{
			var sh = L("shares").Where(s => S(s, "geosound_doi") == x.Get("geosounddoi") && S(s, "touserdoi") == x.MeId).ToList();
			if (sh.Count == 0) return Err("ERROR_unknown_geosound");
			foreach (var s in sh) { s["pending"] = "0"; AddContact(x.MeId, S(s, "fromuserdoi")); AddContact(S(s, "fromuserdoi"), x.MeId); }
			return Ok();
		});

		// ---- geosound.php: mute group ----
		Func<Ctx, object> Mute(string field) => U(x => { Link("mutes", new Rec { ["userdoi"] = x.MeId, ["doi"] = x.Get(field) }, "userdoi", "doi"); return Ok(); });
		Func<Ctx, object> Unmute(string field) => U(x => { Unlink("mutes", "userdoi", x.MeId, "doi", x.Get(field)); return Ok(); });
		A["geosound/muteGeoSound"] = Mute("geosounddoi"); A["geosound/unmuteGeoSound"] = Unmute("geosounddoi");
		A["geosound/muteUserGeoSound"] = Mute("fromuserdoi"); A["geosound/unmuteUserGeoSound"] = Unmute("fromuserdoi");
		A["geosound/muteSoundCourse"] = Mute("soundcoursedoi"); A["geosound/unmuteSoundCourse"] = Unmute("soundcoursedoi");
		A["geosound/unmuteAllGeoSound"] = U(x => { Unlink("mutes", "userdoi", x.MeId); return Ok(); });
		A["geosound/muteLocalGeoSound"] = U(x =>
		{
			foreach (var g in L("geosounds").Where(g => Dist(N(g, "latitude"), N(g, "longitude"), x.D("latitude"), x.D("longitude")) <= N(g, "radius")).ToList())
				Link("mutes", new Rec { ["userdoi"] = x.MeId, ["doi"] = S(g, "geosound_doi") }, "userdoi", "doi");
			return Ok();
		});
		A["geosound/updateChannelCoordinates"] = OwnCh("channeldoi", (x, c) => { c["channel_latitude"] = x.D("data[latitude]"); c["channel_longitude"] = x.D("data[longitude]"); return Ok(); });

		// ---- channel.php ----
		A["channel/listChannel"] = x =>
		{
			if (x.Has("geosounddoi")) return List("channels", L("channels").Where(c => Linked(S(c, "channel_doi"), x.Get("geosounddoi"))));
			if (x.Has("soundcoursedoi")) return List("channels", L("channels").Where(c => L("chancourses").Any(l => S(l, "channel_doi") == S(c, "channel_doi") && S(l, "soundcourse_doi") == x.Get("soundcoursedoi"))));
			if (x.Get("control[locationmode]") != "1") return List("channels", Chans(x));
			double la = x.D("control[latitude]"), lo = x.D("control[longitude]");
			return List("channels", Chans(x).Where(c => N(c, "channel_latitude") != 0 && Dist(la, lo, N(c, "channel_latitude"), N(c, "channel_longitude")) <= x.D("control[radius]"))
				.OrderBy(c => Dist(la, lo, N(c, "channel_latitude"), N(c, "channel_longitude"))));
		};
		A["channel/listApplicationChannel"] = x => List("channels", Chans(x));
		A["channel/getChannel"] = x => List("channels", L("channels").Where(c => S(c, "channel_doi") == x.Get("channeldoi")));
		A["channel/getHighlightChannel"] = x => List("channels", Chans(x).Where(c => S(c, "_highlight") == "1").Take(1));
		A["channel/listHighlightChannel"] = x => List("channels", Chans(x).Where(c => S(c, "_highlight") == "1"));
		A["channel/getApplicationHighlightChannel"] = x =>
		{
			string h = S(Find("applications", "application_doi", x.Get("control[wlDoi]")), "_highlightchannel");
			return List("channels", h != "" ? L("channels").Where(c => S(c, "channel_doi") == h) : Chans(x).Where(c => S(c, "_highlight") == "1").Take(1));
		};
		A["channel/createChannel"] = U(x =>
		{
			if (x.Get("data[title]") == "") return Err("ERROR_empty_title");
			var c = Channel(x, x.Get("data[title]"), new Rec
			{
				["channel_doi"] = Id("ch"), ["channel_wlDoi"] = x.Get("data[wlDoi]"), ["channel_subtitle"] = "", ["channel_description"] = "", ["channel_color"] = "0,255,255,80",
				["channel_picture"] = "", ["channel_thumbpicture"] = "", ["channel_ownerdoi"] = x.MeId, ["channel_published"] = "0", ["channel_soundcourse"] = "0",
				["channel_timeline"] = "0", ["channel_synchro"] = "0", ["channel_event"] = "0", ["channel_startdate"] = "0000-00-00 00:00:00", ["channel_enddate"] = "0000-00-00 00:00:00",
				["channel_latitude"] = 0.0, ["channel_longitude"] = 0.0, ["channel_balisecrossfade"] = 5.0, ["channel_lightintensity"] = 1.0, ["channel_zoomlevel"] = 16.0,
				["channel_osmbaseurl"] = "", ["channel_osmbasetoken"] = "", ["channel_osmtileimageextension"] = "@2x.png"
			});
			L("channels").Add(c);
			return Ok(("channel_doi", c["channel_doi"]));
		});
		A["channel/updateChannel"] = OwnCh("control[channeldoi]", (x, c) =>
		{
			if (x.Has("data[title]") && x.Get("data[title]") == "") return Err("ERROR_empty_title");
			Channel(x, x.Get("data[title]"), c);
			return Ok();
		});
		A["channel/deleteChannel"] = OwnCh("channeldoi", (x, c) =>
		{
			L("channels").Remove(c);
			foreach (var k in new[] { "chanlinks", "chancourses", "locations" }) Unlink(k, "channel_doi", S(c, "channel_doi"));
			return Ok();
		});
		A["channel/setChannelPublished"] = OwnCh("control[channeldoi]", (x, c) => { c["channel_published"] = x.F("control[published]"); return Ok(); });
		A["channel/setChannelTimeline"] = OwnCh("control[channeldoi]", (x, c) => { c["channel_timeline"] = x.F("control[timeline]"); return Ok(); });
		A["channel/hasRights"] = x => Ok(("status", HasRights(Find("channels", "channel_doi", x.Get("channeldoi")), x) ? 1L : 0L));
		Func<Ctx, object> ChanLink(Func<Ctx, Rec, object> f) => U(x =>
		{
			var c = Find("channels", "channel_doi", x.Get("channeldoi"));
			return c == null ? Err("nok") : !HasRights(c, x) ? Err("nok") : f(x, c);
		});
		A["channel/linkGeoSound"] = ChanLink((x, c) =>
		{
			if (Find("geosounds", "geosound_doi", x.Get("geosounddoi")) == null) return Err("ERROR_unknown_geosound");
			Link("chanlinks", new Rec { ["channel_doi"] = S(c, "channel_doi"), ["geosound_doi"] = x.Get("geosounddoi") }, "channel_doi", "geosound_doi");
			return Ok();
		});
		A["channel/unlinkGeoSound"] = ChanLink((x, c) => { Unlink("chanlinks", "channel_doi", S(c, "channel_doi"), "geosound_doi", x.Get("geosounddoi")); return Ok(); });
		A["channel/linkUserGeoSound"] = ChanLink((x, c) =>
		{
			foreach (var g in L("geosounds").Where(g => S(g, "userdoi") == x.MeId).ToList())
				Link("chanlinks", new Rec { ["channel_doi"] = S(c, "channel_doi"), ["geosound_doi"] = S(g, "geosound_doi") }, "channel_doi", "geosound_doi");
			return Ok();
		});
		A["channel/linkSoundCourse"] = ChanLink((x, c) =>
		{
			if (Find("soundcourses", "soundcourse_doi", x.Get("soundcoursedoi")) == null) return Err("nok");
			Link("chancourses", new Rec { ["channel_doi"] = S(c, "channel_doi"), ["soundcourse_doi"] = x.Get("soundcoursedoi") }, "channel_doi", "soundcourse_doi");
			return Ok();
		});
		A["channel/unlinkSoundCourse"] = ChanLink((x, c) => { Unlink("chancourses", "channel_doi", S(c, "channel_doi"), "soundcourse_doi", x.Get("soundcoursedoi")); return Ok(); });
		A["channel/clearGeoSoundChannelLink"] = OwnG((x, g) => { Unlink("chanlinks", "geosound_doi", S(g, "geosound_doi")); return Ok(); });
		A["channel/clearSoundCourseChannelLink"] = OwnC((x, c) => { Unlink("chancourses", "soundcourse_doi", S(c, "soundcourse_doi")); return Ok(); });
		A["channel/getChannelPicture"] = x => Img(S(Find("channels", "channel_doi", x.Get("channeldoi")), "channel_picture"));

		// ---- soundcourse.php ----
		A["soundcourse/createSoundCourse"] = U(x =>
		{
			if (x.Get("data[soundcourse_title]") == "") return Err("ERROR_empty_title");
			string doi = Id("sc");
			L("soundcourses").Add(new Rec
			{
				["soundcourse_doi"] = doi, ["soundcourse_creationdate"] = Now, ["soundcourse_title"] = x.Get("data[soundcourse_title]"),
				["soundcourse_description"] = x.Get("data[soundcourse_description]"), ["soundcourse_picture"] = "", ["soundcourse_thumbpicture"] = "",
				["path"] = "", ["userdoi"] = x.MeId, ["soundcourse_published"] = "0"
			});
			return Ok(("soundcourse_doi", doi));
		});
		A["soundcourse/updateSoundCourse"] = OwnC((x, c) =>
		{
			if (x.Has("data[soundcourse_title]") && x.Get("data[soundcourse_title]") == "") return Err("ERROR_empty_title");
			foreach (var k in new[] { "soundcourse_title", "soundcourse_description" }) if (x.Has("data[" + k + "]")) c[k] = x.Get("data[" + k + "]");
			return Ok();
		});
		A["soundcourse/deleteSoundCourse"] = OwnC((x, c) =>
		{
			L("soundcourses").Remove(c);
			foreach (var k in new[] { "courselinks", "chancourses" }) Unlink(k, "soundcourse_doi", S(c, "soundcourse_doi"));
			return Ok();
		});
		A["soundcourse/getSoundCourse"] = x =>
		{
			var c = Find("soundcourses", "soundcourse_doi", x.Get("soundcoursedoi"));
			return c == null ? Err("nok") : List("soundcourses", new[] { Owned(c) });
		};
		A["soundcourse/listSoundCourse"] = U(x => Page(x, "soundcourses", L("soundcourses").Where(c => S(c, "userdoi") == x.MeId).ToList().Select(Owned)));
		A["soundcourse/listPublicSoundCourse"] = x => Page(x, "soundcourses", L("soundcourses").Where(c => S(c, "soundcourse_published") == "1").ToList().Select(Owned));
		A["soundcourse/setSoundCoursePublished"] = OwnC((x, c) => { c["soundcourse_published"] = x.F("published"); return Ok(); });
		A["soundcourse/listGeoSound"] = x => Page(x, "geosounds", CourseGeos(x.Get("soundcoursedoi")).ToList().Select(g => Geo(g, x)));
		A["soundcourse/getFirstGeoSound"] = x => List("geosounds", CourseGeos(x.Get("soundcoursedoi")).Take(1).ToList().Select(g => Geo(g, x)));
		A["soundcourse/linkGeoSound"] = OwnC((x, c) =>
		{
			if (Find("geosounds", "geosound_doi", x.Get("geosounddoi")) == null) return Err("ERROR_unknown_geosound");
			Unlink("courselinks", "soundcourse_doi", S(c, "soundcourse_doi"), "geosound_doi", x.Get("geosounddoi"));
			// Rank 0 (the client's selector link) appends the sound after the course's last one.
			long rank = x.I("geosoundrank") > 0 ? x.I("geosoundrank") : CourseGeos(S(c, "soundcourse_doi")).Select(g => (long)g["geosoundrank"]).DefaultIfEmpty(0).Max() + 1;
			L("courselinks").Add(new Rec { ["soundcourse_doi"] = S(c, "soundcourse_doi"), ["geosound_doi"] = x.Get("geosounddoi"), ["geosoundrank"] = rank });
			return Ok();
		});
		A["soundcourse/unlinkGeoSound"] = OwnC((x, c) => { Unlink("courselinks", "soundcourse_doi", S(c, "soundcourse_doi"), "geosound_doi", x.Get("geosounddoi")); return Ok(); });
		A["soundcourse/updateGeoSoundOrder"] = OwnC((x, c) =>
		{
			for (int i = 0; x.Has("geosounddoi[" + i + "]"); i++)
				foreach (var l in L("courselinks").Where(l => S(l, "soundcourse_doi") == S(c, "soundcourse_doi") && S(l, "geosound_doi") == x.Get("geosounddoi[" + i + "]"))) l["geosoundrank"] = (long)i + 1;
			return Ok();
		});
		A["soundcourse/updateSoundCoursePicture"] = OwnC((x, c) =>
		{
			if (x.Upload == null) return Err("ERROR_invalid_imageselected");
			c["soundcourse_picture"] = c["soundcourse_thumbpicture"] = Save(S(c, "soundcourse_doi"), x.Upload, x.UploadName, ".png");
			return Ok(("soundcourse_picture", c["soundcourse_picture"]), ("soundcourse_thumbpicture", c["soundcourse_thumbpicture"]));
		});
		A["soundcourse/deleteSoundCoursePicture"] = OwnC((x, c) => { c["soundcourse_picture"] = c["soundcourse_thumbpicture"] = ""; return Ok(); });

		// ---- usercontact.php ----
		A["usercontact/createUserContact"] = U(x =>
		{
			if (x.Get("linkeduserdoi") == "") return Err("ERROR_empty_userdoi");
			if (Find("users", "userdoi", x.Get("linkeduserdoi")) == null || x.Get("linkeduserdoi") == x.MeId) return Err("ERROR_unknown_user");
			AddContact(x.MeId, x.Get("linkeduserdoi"));
			return Ok();
		});
		A["usercontact/deleteUserContact"] = U(x => { Unlink("contacts", "userdoi", x.MeId, "linkeduserdoi", x.Get("linkeduserdoi")); return Ok(); });
		A["usercontact/listUserContact"] = U(x => Page(x, "userprofiles", L("contacts").Where(c => S(c, "userdoi") == x.MeId)
			.Select(c => Find("users", "userdoi", S(c, "linkeduserdoi"))).Where(u => u != null).ToList()));

		// ---- userfavorites.php ----
		A["userfavorites/createUserFavorites"] = U(x =>
		{
			if (Find("geosounds", "geosound_doi", x.Get("geosounddoi")) == null) return Err("ERROR_unknown_geosound");
			var f = L("favorites").FirstOrDefault(r => S(r, "userdoi") == x.MeId && S(r, "geosound_doi") == x.Get("geosounddoi"));
			if (f == null) L("favorites").Add(f = new Rec { ["favorites_doi"] = Id("fav"), ["userdoi"] = x.MeId, ["geosound_doi"] = x.Get("geosounddoi"), ["_wlDoi"] = x.Get("control[wlDoi]"), ["date"] = Now });
			return Ok(("favorites_doi", f["favorites_doi"]));
		});
		A["userfavorites/deleteUserFavorites"] = U(x =>
		{
			L("favorites").RemoveAll(f => S(f, "userdoi") == x.MeId && (x.Get("favoritesdoi") != "" ? S(f, "favorites_doi") == x.Get("favoritesdoi") : S(f, "geosound_doi") == x.Get("geosounddoi")));
			return Ok();
		});
		A["userfavorites/clearUserFavorites"] = U(x =>
		{
			L("favorites").RemoveAll(f => S(f, "userdoi") == x.MeId && (x.Get("control[wlDoi]") == "" || S(f, "_wlDoi") == "" || S(f, "_wlDoi") == x.Get("control[wlDoi]")));
			return Ok();
		});
		A["userfavorites/listUserFavorites"] = U(x => GeoPage(x, Geos(x).Where(g => L("favorites").Any(f => S(f, "userdoi") == x.MeId && S(f, "geosound_doi") == S(g, "geosound_doi")))));

		// ---- userhistory.php ----
		A["userhistory/createUserHistory"] = U(x =>
		{
			if (Find("geosounds", "geosound_doi", x.Get("geosounddoi")) == null) return Err("ERROR_unknown_geosound");
			if (S(Params(x.Me), "historyOnOff") != "1") return Ok();
			var h = L("history").FirstOrDefault(r => S(r, "userdoi") == x.MeId && S(r, "geosound_doi") == x.Get("geosounddoi"));
			if (h == null) L("history").Add(h = new Rec { ["history_doi"] = Id("hist"), ["userdoi"] = x.MeId, ["geosound_doi"] = x.Get("geosounddoi"), ["_wlDoi"] = x.Get("control[wlDoi]") });
			h["history_creationdate"] = Now;
			if (x.Get("control[viewed]") == "1") h["viewed"] = "1";
			if (x.Get("control[played]") == "1") h["played"] = "1";
			return Ok(("history_doi", h["history_doi"]));
		});
		A["userhistory/deleteUserHistory"] = U(x =>
		{
			int n = L("history").RemoveAll(h => S(h, "userdoi") == x.MeId && (x.Get("historydoi") != "" ? S(h, "history_doi") == x.Get("historydoi") : S(h, "geosound_doi") == x.Get("geosounddoi")));
			return n == 0 ? Err("ERROR_unknown_history") : Ok();
		});
		A["userhistory/clearUserHistory"] = U(x =>
		{
			L("history").RemoveAll(h => S(h, "userdoi") == x.MeId && (x.Get("control[wlDoi]") == "" || S(h, "_wlDoi") == "" || S(h, "_wlDoi") == x.Get("control[wlDoi]")));
			return Ok();
		});
		A["userhistory/listUserHistory"] = U(x =>
		{
			string wl = x.Get("control[wlDoi]");
			return Page(x, "geosounds", L("history").Where(h => S(h, "userdoi") == x.MeId && (wl == "" || S(h, "_wlDoi") == "" || S(h, "_wlDoi") == wl))
				.OrderByDescending(h => S(h, "history_creationdate")).Select(h => (h, g: Find("geosounds", "geosound_doi", S(h, "geosound_doi")))).Where(p => p.g != null).ToList()
				.Select(p => new Rec(Geo(p.g, x)) { ["history_doi"] = p.h["history_doi"], ["history_creationdate"] = p.h["history_creationdate"] }));
		});

		// ---- dictionary.php, soundlibrary.php, userparameters.php ----
		Func<Ctx, object> Dict(string type) => x => List("items", L("dictionary").Where(d => S(d, "_type") == type
			&& S(d, "lang").Equals(x.Get("control[lang]"), StringComparison.OrdinalIgnoreCase) && (S(d, "_wlDoi") == "" || S(d, "_wlDoi") == x.Get("control[wlDoi]"))));
		A["dictionary/listDictionaryLabel"] = Dict("label");
		A["dictionary/listDictionaryError"] = Dict("error");
		A["dictionary/listDictionaryMessage"] = Dict("message");
		A["soundlibrary/listUserSounds"] = U(x => Page(x, "sounds", L("sounds").Where(s => S(s, "userdoi") == x.MeId)));
		A["userparameters/getUserParameters"] = U(x => Ok(("nbItem", 1L), ("usersparameters", new List<Rec> { Params(x.Me) })));
		A["userparameters/updateUserParameters"] = U(x =>
		{
			foreach (var k in new[] { "historyOnOff", "locationOnOff" }) if (x.Has("data[" + k + "]")) x.Me["_" + k] = x.F("data[" + k + "]");
			return Ok();
		});

		// ---- application.php ----
		A["application/listApplication"] = x => List("applications", L("applications"));
		A["application/getApplication"] = x => List("applications", L("applications").Where(a => S(a, "application_doi") == x.Get("application_doi")));
		foreach (var (act, key) in new[] { ("getApplicationIconMenu", "application_iconmenu"), ("getApplicationIcon", "application_icon"), ("getApplicationIconBackground", "application_iconbackground") })
			A["application/" + act] = x => Img(S(Find("applications", "application_doi", x.Get("application_doi")), key));

		// ---- location.php ----
		A["location/setLocation"] = x =>
		{
			string c = x.Get("data[channel_doi]");
			if (c == "") return Err("nok");
			var l = Find("locations", "channel_doi", c);
			if (l == null) L("locations").Add(l = new Rec { ["channel_doi"] = c });
			l["latitude"] = x.D("data[latitude]"); l["longitude"] = x.D("data[longitude]"); l["heading"] = x.D("data[heading]"); l["_userdoi"] = x.MeId; l["_date"] = Now;
			return Ok();
		};
		A["location/getLocation"] = x => List("locations", L("locations").Where(l => S(l, "channel_doi") == x.Get("channel_doi")));
	}
}

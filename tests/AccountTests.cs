using System.Linq;
using EVENTS;
using IXNOTOR;
using UnityEngine;
using Xunit;
using Rec = System.Collections.Generic.Dictionary<string, object>;

public class AccountTests
{
	// The app launched, logged in as login/password through the login panel when given.
	static App Start(string login = null, string password = null)
	{
		var app = new App();
		Assert.True(app.Launched());
		if (login != null) Assert.True(app.LogIn(login, password) && app.Until(() => !Shown("LoginPanel")));
		return app;
	}
	static void Run(params string[] lines) { foreach (var l in lines) Player.Program.Run(l); }
	static void LogIn(string login, string password) => Run("call CGuiUser OpenLoginPanel", "type login " + login, "type password " + password, "click LoginButton");
	static void Close(string dialog) => CEvents.instance.Raise(new GameEvent(GameEventType.Close, dialog));
	static dfControl C(string name) => Player.Program.Control(name);
	static bool Shown(string panel) => C(panel).gameObject.activeInHierarchy;
	static string Text(string name) => C(name).Text;
	static Rec User(App app, string login) => app.Server.Records("users").Single(u => (string)u["_login"] == login);
	static bool ErrorShown(App app, string error) => app.Until(() => Shown("ErrorPanel") && Text("ErrorPanel/InformationMessageContent") == CTextResources.Instance.getError(error), 300);

	[Fact]
	public void LogInShowsTheUserConnectedWithTheConditionsAcceptedAndTheParametersFetched()
	{
		using var app = Start();
		User(app, "demo")["_cgu_1.0"] = 0L;
		LogIn("demo", "demo");
		Assert.True(app.Until(() => CUser.Instance.IsConnected && C("NavigationPanel/AddGeoSound").gameObject.activeSelf && !Shown("LoginPanel")));
		Assert.Equal("u-demo", CUser.Instance.CurrentUser.userdoi);
		Assert.True(app.Until(() => (long)User(app, "demo")["_cgu_1.0"] == 1 && CUserParameters.Instance.CurrentUserParameters.totalContact == 1));
	}

	[Fact]
	public void AWrongPasswordOrEmptyFieldsShowTheErrorAndLeaveTheUserOut()
	{
		using var app = Start();
		LogIn("demo", "nope");
		Assert.True(ErrorShown(app, "ERROR_wronglogin"));
		Close("CGuiError");
		LogIn("", "");
		Assert.True(ErrorShown(app, "ERROR_empty_login"));
		Assert.False(CUser.Instance.IsConnected);
	}

	[Fact]
	public void LogOutAfterConfirming()
	{
		using var app = Start("demo", "demo");
		Run("call CGuiUser DoLogout");
		Assert.True(app.Until(() => Shown("ConfirmationPanel")));
		Run("click ValidateButton");
		Assert.True(app.Until(() => !CUser.Instance.IsConnected));
		Assert.Equal(0, PlayerPrefs.GetInt("UserLogged"));
	}

	[Fact]
	public void LostPasswordSendsAMailToTheUser()
	{
		using var app = Start();
		Run("call CGuiUser OpenLoginPanel", "click LostPasswordButton", "type email demo@example.org", "click SendButton");
		Assert.True(app.Until(() => Shown("ConfirmationPanel")));
		Run("click ValidateButton");
		Assert.True(app.Until(() => app.Server.Records("mails").Any(m => (string)m["to"] == "demo@example.org") && !Shown("LostPasswordPanel")));
	}

	[Fact]
	public void AcceptingTheConditionsClosesTheAgreementAndRejectingThemLogsOut()
	{
		using var app = Start("demo", "demo");
		var demo = User(app, "demo");
		Run("call CGuiAgreement OpenAgreementForAccepting");
		Assert.True(C("AgreementPanel/Container/OKButton").gameObject.activeSelf && !C("AgreementPanel/Container/CloseButton").gameObject.activeSelf);
		Run("call CGuiUser AcceptConditions");
		Assert.True(app.Until(() => !Shown("AgreementPanel")));
		Assert.Equal(1L, demo["_cgu_1.0"]);
		Run("call CGuiAgreement OpenAgreementForAccepting", "call CGuiUser RejectConditions");
		Assert.True(app.Until(() => !Shown("AgreementPanel") && !CUser.Instance.IsConnected));
		Assert.Equal(2L, demo["_cgu_1.0"]);
	}

	[Fact]
	public void BasicAndPremiumAccountRequestsReachTheServerAndThankTheUser()
	{
		using var app = Start();
		Run("call CGuiUserAccount OpenUserNewBasicAccountPanel", "type BindEdit_login neo", "type BindEdit_password pw", "type BindEdit_confpassword pw",
			"type BindEdit_firstname Neo", "type BindEdit_lastname Anderson", "type BindEdit_email neo@example.org", "type BindEdit_confemail neo@example.org",
			"click UserNewBasicAccountPanel/UpdateButton");
		Assert.True(app.Until(() => Shown("InformationMessagePanel") && !Shown("UserNewBasicAccountPanel")));
		Assert.Contains(app.Server.Records("users"), u => (string)u["_login"] == "neo" && (string)u["email"] == "neo@example.org");
		Close("CGuiInformationMessage");
		Run("call CGuiUserAccount OpenUserNewPremiumAccountPanel", "type BindEdit_company Acme", "type BindEdit_firstname Ann",
			"type BindEdit_lastname Pro", "type BindEdit_email ann@example.org", "type BindEdit_confemail ann@example.org", "click UserNewPremiumAccountPanel/UpdateButton");
		Assert.True(app.Until(() => app.Server.Records("requests").Any(r => (string)r["company"] == "Acme" && (string)r["flagpro"] == "1") && !Shown("UserNewPremiumAccountPanel")));
	}

	[Fact]
	public void AnAccountRequestWithBadFieldsShowsTheErrorAndKeepsTheForm()
	{
		using var app = Start();
		Run("call CGuiUserAccount OpenUserNewBasicAccountPanel", "type BindEdit_firstname Neo", "type BindEdit_lastname A", "type BindEdit_email neo@example.org",
			"type BindEdit_confemail neo@other.org", "click UserNewBasicAccountPanel/UpdateButton");
		Assert.True(ErrorShown(app, "ERROR_notequal_email"));
		Close("CGuiError");
		Run("type BindEdit_confemail neo@example.org", "click UserNewBasicAccountPanel/UpdateButton");
		Assert.True(ErrorShown(app, "ERROR_empty_login"));
		Assert.True(Shown("UserNewBasicAccountPanel"));
		Assert.Equal(2, app.Server.Records("users").Count);
	}

	[Fact]
	public void MyAccountShowsMyData()
	{
		using var app = Start("guide", "guide");
		Run("call CGuiUserAccount OpenUserAccountPanel");
		Assert.True(Shown("UserAccountPanel"));
		Assert.Equal(("Anna", "guide@example.org", "Canal sounds"), (Text("Bind_firstname"), Text("Bind_email"), Text("Bind_company")));
	}

	[Fact]
	public void EditingMyProfileStoresItAndShowsIt()
	{
		using var app = Start("guide", "guide");
		Run("call CGuiUserAccount OpenUserAccountPanel", "call CGuiUserAccount OpenUserAccountNPSEPanel", "type BindEdit_firstname Anne", "type BindEdit_company Canal",
			"call CGuiUserAccount UpdateUserAccountNPSE");
		Assert.True(app.Until(() => !Shown("UserAccountNPSEPanel")));
		Assert.Equal(("Anne", "Canal"), ((string)User(app, "guide")["firstname"], (string)User(app, "guide")["company"]));
		Assert.Equal("Anne", Text("UserAccountPanel/Bind_firstname"));
	}

	[Fact]
	public void ChangingLoginAndPasswordStoresThemForTheNextLogin()
	{
		using var app = Start("demo", "demo");
		Run("call CGuiUserAccount OpenUserAccountPanel", "call CGuiUserAccount OpenUserAccountLPPanel", "type BindEdit_login demo2", "type BindEdit_oldpassword demo",
			"type BindEdit_newpassword secret", "type BindEdit_confnewpassword secret", "call CGuiUserAccount UpdateUserAccountLP");
		Assert.True(app.Until(() => !Shown("UserAccountLPPanel")));
		var demo = app.Server.Records("users").Single(u => (string)u["userdoi"] == "u-demo");
		Assert.Equal(("demo2", "secret"), ((string)demo["_login"], (string)demo["_password"]));
		Assert.Equal(("demo2", "secret"), (PlayerPrefs.GetString("UserLogin"), PlayerPrefs.GetString("UserPassword")));
	}

	[Fact]
	public void MyAvatarComesFromAPickedPictureOrTheWebcam()
	{
		using var app = Start("demo", "demo");
		var png = System.IO.Path.Combine(Application.temporaryCachePath, "me.png");
		System.IO.File.WriteAllBytes(png, IxnoServer.WebServer.BlankPng);
		Run("call CGuiUserAccount OpenUserAccountPanel", "call CGuiUserAccount EditAvatar", "pick image " + png);
		var demo = User(app, "demo");
		var sprite = (dfWebSprite)C("UserAccountPanel/Bind_avatarfilename");
		Assert.True(app.Until(() => (string)demo["avatarfilename"] != "" && sprite.URL == ((string)demo["avatarfilename"]).Replace("{base}", app.Server.BaseUrl)));
		var first = (string)demo["avatarfilename"];
		Run("call CGuiWebCam OpenWebCamPanel", "call CGuiWebCam ToggleVideoPhoto");
		Assert.True(app.Until(() => (string)demo["avatarfilename"] != first));
	}

	[Fact]
	public void MyQuotasAreShownAndTheHistorySwitchIsSaved()
	{
		using var app = Start("demo", "demo");
		Run("call CGuiUserParameters OpenUserParametersPanel");
		var rows = C("ParametersScrollPanel");
		Assert.True(app.Until(() => rows.Controls.Count == 5));
		var contacts = rows.Controls.Single(r => r.Find<dfLabel>("Item")?.Text == CTextResources.Instance.getLabel(LabelID.maxContact));
		Assert.Equal(("100", "1", true), (contacts.Find<dfLabel>("Value").Text, contacts.Find<dfLabel>("ExtraValue").Text, contacts.IsVisible));
		Run("check historyOnOff false", "call CGuiUserParameters UpdateUserParameters");
		Assert.True(app.Until(() => !Shown("UserParametersPanel")));
		Assert.Equal("0", IxnoServer.WebServer.S(User(app, "demo"), "_historyOnOff"));
	}

	[Fact]
	public void TheLeftMenuAccountItemsOpenTheirScreensOrLogOut()
	{
		using var app = Start();
		Run("call CGuiLeftMenu OpenLeftMenu", "click CONNECTION");
		Assert.True(app.Until(() => Shown("LoginPanel")));
		Run("call CGuiUser CloseLoginPanel", "click REGISTRATION");
		Assert.True(app.Until(() => Shown("UserNewBasicAccountPanel")));
		Run("call CGuiUserAccount CloseUserNewBasicAccountPanel");
		LogIn("demo", "demo");
		Assert.True(app.Until(() => CUser.Instance.IsConnected && !Shown("LoginPanel")));
		Run("call CGuiLeftMenu updateMenu", "click SETTINGS");
		Assert.True(app.Until(() => Shown("UserParametersPanel")));
		Run("call CGuiUserParameters CloseUserParametersPanel", "click PROFIL");
		Assert.True(app.Until(() => Shown("UserAccountPanel")));
		Close("CGuiUserAccount");
		Run("click DECONNECTION");
		Assert.True(app.Until(() => Shown("ConfirmationPanel")));
	}

	[Fact]
	public void AnEventNamingADialogReachesOnlyThatDialog()
	{
		using var app = Start();
		var dialogs = new[] { "LoginPanel", "UserAccountPanel", "UserParametersPanel", "AgreementPanel", "AboutPanel" };
		CEvents.instance.Raise(new GameEvent(GameEventType.Open, "CGuiUser"));
		app.Until(() => false, 5);
		Assert.Equal(new[] { "LoginPanel" }, dialogs.Where(Shown));
		CEvents.instance.Raise(new GameEvent(GameEventType.Close, "CGuiAbout"));
		app.Until(() => false, 5);
		Assert.True(Shown("LoginPanel"));
	}
}

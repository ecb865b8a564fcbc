/*
 * Tests that play the app the way a user would, through Player.Program.Run script lines ("click",
 * "type", "select", "check", "pick image", "wait"), and read the result back from controls that
 * Player.Program.Control finds by name or by a path such as "ErrorPanel/CloseButton". Screens
 * update as the app runs, so every check on later state goes through app.Until, which polls a
 * condition and returns false if it never holds within its limit. Some tests assert a false Until
 * to prove that a panel never appears. Server state is read from app.Server.Records dictionaries,
 * and some tests change those records directly to set up a case. Each test owns its App through a
 * using.
 */
using System.Linq;
using IXNOTOR;
using UnityEngine;
using Xunit;
using Rec = System.Collections.Generic.Dictionary<string, object>;

// Language, information screens and the account screens, driven by their controls.
public class AccountTests
{
	// The app launched, logged in as login/password through the login panel when given.
	static App Start(string login = null, string password = null)
	{
		var app = new App();
		Assert.True(app.Launched());
		// A login counts only when LogIn returns true and the LoginPanel has closed, so every test
		// that passes a login starts with the dialog gone.
		if (login != null) Assert.True(app.LogIn(login, password) && app.Until(() => !Shown("LoginPanel")));
		return app;
	}
	/// <summary>
	/// Lines run strictly in order, so a click that opens a panel comes before the lines that type
	/// into that panel.
	/// </summary>
	static void Run(params string[] lines) { foreach (var l in lines) Player.Program.Run(l); }
	/// <summary>
	/// Opens the dialog through the "Login" control, fills both fields and submits. It does not
	/// wait, so callers check the outcome with Until.
	/// </summary>
	static void LogIn(string login, string password) => Run("click Login", "type login " + login, "type password " + password, "click LoginButton");
	static dfControl C(string name) => Player.Program.Control(name);
	static bool Shown(string panel) => C(panel).IsShown;
	static string Text(string name) => C(name).Text;
	/// <summary>
	/// The texts of the labels named "Item" under the left menu, in child order. They follow the
	/// current language: six French entries at launch and six English ones after switching.
	/// </summary>
	static string[] MenuItems() => C("LeftMenu/MenuPanel").GetComponentsInChildren<dfLabel>().Where(l => l.name == "Item").Select(l => l.Text).ToArray();
	/// <summary>
	/// Single throws unless exactly one user has this login. The tests then read and write the
	/// returned record, and some rely on it showing the server's later changes (the agreement flag
	/// at acceptance, for example).
	/// </summary>
	static Rec User(App app, string login) => app.Server.Records("users").Single(u => (string)u["_login"] == login);
	/// <summary>
	/// The expected message is looked up through CTextResources by error key, so the check holds in
	/// whichever language is active.
	/// </summary>
	static bool ErrorShown(App app, string error) => app.Until(() => Shown("ErrorPanel") && Text("ErrorPanel/InformationMessageContent") == CTextResources.Instance.getError(error), 300);
	static bool Closed(App app, string panel) => app.Until(() => !Shown(panel), 300);

	[Fact]
	public void TheLanguageSelectorAndTheLanguageButtonSwitchTheTextsOfTheWelcomePanelAndTheMenu()
	{
		using var app = new App();
		// Launch, the welcome singleton, the welcome panel and all six menu items must be ready
		// before any text is read. The texts asserted next are in French, the starting language.
		Assert.True(app.Until(() => app.Root.applicationLaunched && CGuiWelcome.Instance != null && Shown("WelcomePanel") && MenuItems().Length == 6));
		Assert.Equal(("BIENVENUE", "Cliquez ici pour commencer\n\nN'oubliez pas votre casque"), (Text("WelcomeTitle"), Text("WelcomeButtonText")));
		Assert.Equal(new[] { "À PROPOS", "INFORMATIONS LÉGALES", "CONDITIONS D'UTILISATION", "AIDE", "INSCRIPTION", "CONNEXION" }, MenuItems());
		// Index 1 of the selector gives English, as the next two assertions show.
		Run("select LanguageSelector 1");
		Assert.True(app.Until(() => Text("WelcomeTitle") == "WELCOME"));
		Assert.Equal((Language.en, "Click here to start\n\nDon't forget your headphones"), (app.Root.currentLanguage, Text("WelcomeButtonText")));
		Run("click WelcomeButton");
		App.OpenMenu();
		Assert.True(app.Until(() => MenuItems().SequenceEqual(new[] { "ABOUT", "LEGAL INFORMATION", "TERMS OF USE", "HELP", "SIGN UP", "LOG IN" })));
		// Each press flips between fr and en, and the button's text shows the code of the language
		// now active.
		Run("click ToggleLanguageButton");
		Assert.Equal((Language.fr, "FR"), (app.Root.currentLanguage, Text("ToggleLanguageButton")));
		Run("click ToggleLanguageButton");
		Assert.Equal((Language.en, "EN"), (app.Root.currentLanguage, Text("ToggleLanguageButton")));
	}

	[Fact]
	public void TheInformationPanelsOpenFromTheMenuAndTheNavigationBarAndCloseByTheirButtons()
	{
		using var app = Start();
		App.OpenMenu();
		// Each tuple holds the control that opens the panel, the panel, and its close button. The
		// close is addressed as panel/button so that only that panel's button is pressed.
		foreach (var (opener, panel, close) in new[] { ("MenuPanel/ABOUT", "AboutPanel", "CloseButton"), ("Intro", "IntroPanel", "CloseButton") })
		{
			Run("click " + opener);
			Assert.True(app.Until(() => Shown(panel), 300), panel);
			// The intro panel also has GPS and map mode buttons, and each one swaps the intro text
			// for its own label.
			if (panel == "IntroPanel")
			{
				Run("click IntroPanel/SetGpsMode");
				Assert.Equal(CTextResources.Instance.getLabel(LabelID.INTRO_CONTENT_INSITU), Text("IntroContent"));
				Run("click IntroPanel/SetMapMode");
				Assert.Equal(CTextResources.Instance.getLabel(LabelID.INTRO_CONTENT_FROMHOME), Text("IntroContent"));
			}
			Run("click " + panel + "/" + close);
			Assert.True(Closed(app, panel), panel);
		}
	}

	[Fact]
	public void LogInShowsTheUserConnectedWithTheParametersFetchedAndNoAgreementOnceAccepted()
	{
		using var app = Start();
		App.OpenMenu();
		Run("click MenuPanel/CONNECTION", "type login demo", "type password demo", "click LoginButton");
		// A connected user must also show the AddGeoSound navigation control as active, and the
		// login dialog must have closed.
		Assert.True(app.Until(() => CUser.Instance.IsConnected && C("NavigationPanel/AddGeoSound").gameObject.activeSelf && !Shown("LoginPanel")));
		Assert.Equal("u-demo", CUser.Instance.CurrentUser.userdoi);
		// The parameters arrive after the login; the demo user has 1 in totalContact on the
		// server.
		Assert.True(app.Until(() => CUserParameters.Instance.CurrentUserParameters.totalContact == 1));
		// The short limit of 30 must run out: demo's stored agreement state needs no agreement
		// panel.
		Assert.False(app.Until(() => Shown("AgreementPanel"), 30));
	}

	[Fact]
	public void AWrongPasswordShowsTheErrorAndLeavesTheUserOut()
	{
		using var app = Start();
		LogIn("demo", "nope");
		Assert.True(ErrorShown(app, "ERROR_wronglogin"));
		Assert.False(CUser.Instance.IsConnected);
		// The error panel sits over the login dialog, so it is closed first.
		Run("click ErrorPanel/CloseButton", "click LoginPanel/CloseButton");
		Assert.True(Closed(app, "LoginPanel"));
	}

	[Fact]
	public void LogOutAfterConfirmingOnly()
	{
		using var app = Start("demo", "demo");
		Run("click Logout");
		Assert.True(app.Until(() => Shown("ConfirmationPanel")));
		// Cancelling the confirmation keeps the user connected, and only the confirm button logs
		// out; logging out also stores 0 in the UserLogged pref.
		Run("click ConfirmationPanel/CancelButton");
		Assert.True(Closed(app, "ConfirmationPanel") && CUser.Instance.IsConnected);
		Run("click Logout", "click ValidateButton");
		Assert.True(app.Until(() => !CUser.Instance.IsConnected));
		Assert.Equal(0, PlayerPrefs.GetInt("UserLogged"));
	}

	[Fact]
	public void LostPasswordSendsAMailToAKnownAddressOnly()
	{
		using var app = Start();
		// The address is unknown, so an error shows and the lost-password panel stays open for a
		// retry.
		Run("click Login", "click LostPasswordButton", "type email nobody@example.org", "click SendButton", "click ValidateButton");
		Assert.True(app.Until(() => Shown("ErrorPanel") && Shown("LostPasswordPanel")));
		Run("click ErrorPanel/CloseButton", "type email demo@example.org", "click SendButton", "click ValidateButton");
		// With the known address a mail is recorded for it and the panel closes by itself.
		Assert.True(app.Until(() => app.Server.Records("mails").Any(m => (string)m["to"] == "demo@example.org") && !Shown("LostPasswordPanel")));
		Run("click LostPasswordButton", "click LostPasswordPanel/CloseButton");
		Assert.True(Closed(app, "LostPasswordPanel"));
	}

	[Fact]
	public void TheAgreementOpensAtLoginUntilAcceptedAndRejectingItLogsOut()
	{
		using var app = Start();
		// Pressing OK on the agreement without a logged-in user gives an error and leaves the
		// panel open.
		Run("click Agreement", "click OKButton");
		Assert.True(app.Until(() => Shown("ErrorPanel"), 300) && Shown("AgreementPanel"));
		Run("click ErrorPanel/CloseButton", "click AgreementPanel/Container/CloseButton");
		// Both users' agreement flags are set straight on the server records: demo gets 0 and
		// guide gets 2. Demo reads 1 after accepting; guide still reads 2 after declining.
		var (demo, guide) = (User(app, "demo"), User(app, "guide"));
		(demo["_cgu_1.0"], guide["_cgu_1.0"]) = (0L, 2L);
		LogIn("demo", "demo");
		// Opened at login, the agreement offers a decline button and hides the container's close
		// button, so the user must either accept or decline.
		Assert.True(app.Until(() => Shown("AgreementPanel") && Shown("DeclineButton") && !Shown("AgreementPanel/Container/CloseButton")));
		Run("click OKButton");
		Assert.True(app.Until(() => !Shown("AgreementPanel") && (long)demo["_cgu_1.0"] == 1));
		Run("click Logout", "click ValidateButton");
		Assert.True(app.Until(() => !CUser.Instance.IsConnected));
		LogIn("guide", "guide");
		Assert.True(app.Until(() => Shown("AgreementPanel")));
		// Declining closes the panel, logs the user out and leaves the stored value as it was.
		Run("click DeclineButton");
		Assert.True(app.Until(() => !Shown("AgreementPanel") && !CUser.Instance.IsConnected));
		Assert.Equal(2L, guide["_cgu_1.0"]);
	}

	[Fact]
	public void BasicAndPremiumAccountRequestsReachTheServerAndThankTheUser()
	{
		using var app = Start();
		App.OpenMenu();
		Run("click MenuPanel/REGISTRATION");
		// The registration entry opens the chooser between basic and premium, not the basic form.
		Assert.True(Shown("UserNewAccountPanel") && !Shown("UserNewBasicAccountPanel"));
		Run("click BasicButton", "type BindEdit_login neo", "type BindEdit_password pw", "type BindEdit_confpassword pw",
			"type BindEdit_firstname Neo", "type BindEdit_lastname Anderson", "type BindEdit_email neo@example.org", "type BindEdit_confemail neo@example.org",
			"click UserNewBasicAccountPanel/UpdateButton");
		// Success thanks the user with an information message and closes both the form and the
		// chooser.
		Assert.True(app.Until(() => Shown("InformationMessagePanel") && !Shown("UserNewBasicAccountPanel") && !Shown("UserNewAccountPanel")));
		Assert.Contains(app.Server.Records("users"), u => (string)u["_login"] == "neo" && (string)u["email"] == "neo@example.org");
		// The premium form is reached this time from the login dialog's create-account button. It
		// is stored as a request with flagpro "1", not as a user.
		Run("click InformationMessagePanel/CloseButton", "click Login", "click CreateAccountButton", "click PremiumButton", "type BindEdit_company Acme", "type BindEdit_firstname Ann",
			"type BindEdit_lastname Pro", "type BindEdit_email ann@example.org", "type BindEdit_confemail ann@example.org", "type BindEdit_information Harbour sounds", "click UserNewPremiumAccountPanel/UpdateButton");
		Assert.True(app.Until(() => app.Server.Records("requests").Any(r => (string)r["company"] == "Acme" && (string)r["information"] == "Harbour sounds" && (string)r["flagpro"] == "1") && !Shown("UserNewPremiumAccountPanel")));
	}

	[Fact]
	public void AnAccountRequestWithBadFieldsShowsTheErrorAndKeepsTheForm()
	{
		using var app = Start();
		App.OpenMenu();
		// The two emails differ, so the request must stop on ERROR_notequal_email.
		Run("click MenuPanel/REGISTRATION", "click BasicButton", "type BindEdit_firstname Neo", "type BindEdit_lastname A", "type BindEdit_email neo@example.org",
			"type BindEdit_confemail neo@other.org", "click UserNewBasicAccountPanel/UpdateButton");
		Assert.True(ErrorShown(app, "ERROR_notequal_email"));
		Assert.True(Shown("UserNewBasicAccountPanel"));
		// Still the two seeded users, demo and guide, so nothing was created.
		Assert.Equal(2, app.Server.Records("users").Count);
		Run("click ErrorPanel/CloseButton", "click UserNewBasicAccountPanel/CloseButton", "click UserNewAccountPanel/CancelButton");
		Assert.True(Closed(app, "UserNewBasicAccountPanel") && Closed(app, "UserNewAccountPanel"));
	}

	[Fact]
	public void MyAccountShowsMyData()
	{
		using var app = Start("guide", "guide");
		Run("click Account");
		Assert.True(Shown("UserAccountPanel"));
		// Guide's first name, email and company as seeded on the server.
		Assert.Equal(("Anna", "guide@example.org", "Canal sounds"), (Text("Bind_firstname"), Text("Bind_email"), Text("Bind_company")));
		Run("click UserAccountPanel/CloseButton");
		Assert.True(Closed(app, "UserAccountPanel"));
	}

	[Fact]
	public void EditingMyProfileStoresItAndShowsItUnlessTheEmailIsInvalid()
	{
		using var app = Start("guide", "guide");
		// "anne" is not a valid email, so the first submit stops on the error and keeps the form
		// open.
		Run("click Account", "click EditInformation", "type BindEdit_firstname Anne", "type BindEdit_company Canal", "type BindEdit_email anne",
			"click UserAccountNPSEPanel/UpdateButton");
		Assert.True(ErrorShown(app, "ERROR_invalid_email") && Shown("UserAccountNPSEPanel"));
		Run("click ErrorPanel/CloseButton", "type BindEdit_email anne@example.org", "click UserAccountNPSEPanel/UpdateButton");
		Assert.True(app.Until(() => !Shown("UserAccountNPSEPanel")));
		// Both edited fields reach the server record, and the account panel shows the new first
		// name.
		Assert.Equal(("Anne", "Canal"), ((string)User(app, "guide")["firstname"], (string)User(app, "guide")["company"]));
		Assert.Equal("Anne", Text("UserAccountPanel/Bind_firstname"));
	}

	[Fact]
	public void ChangingLoginAndPasswordStoresThemForTheNextLoginOnceConfirmed()
	{
		using var app = Start("demo", "demo");
		// The confirmation "secre" differs from "secret", so the first submit must fail with
		// ERROR_notequal_password.
		Run("click Account", "click EditLogin", "type BindEdit_login demo2", "type BindEdit_oldpassword demo",
			"type BindEdit_newpassword secret", "type BindEdit_confnewpassword secre", "click UserAccountLPPanel/UpdateButton");
		Assert.True(ErrorShown(app, "ERROR_notequal_password") && Shown("UserAccountLPPanel"));
		Run("click ErrorPanel/CloseButton", "type BindEdit_confnewpassword secret", "click UserAccountLPPanel/UpdateButton");
		Assert.True(app.Until(() => !Shown("UserAccountLPPanel")));
		// Found by userdoi because the login no longer says "demo".
		var demo = app.Server.Records("users").Single(u => (string)u["userdoi"] == "u-demo");
		Assert.Equal(("demo2", "secret"), ((string)demo["_login"], (string)demo["_password"]));
		// The stored login pref follows the new login, and no password is kept in prefs.
		Assert.Equal(("demo2", false), (PlayerPrefs.GetString("UserLogin"), PlayerPrefs.HasKey("UserPassword")));
		Assert.Equal("demo2", Text("UserAccountPanel/Bind_login"));
		// The second change leaves the new-password fields empty, so only the login changes and
		// the password stays "secret".
		Run("click UserAccountPanel/CloseButton", "click Account", "click EditLogin", "type BindEdit_login demo3", "type BindEdit_oldpassword secret", "click UserAccountLPPanel/UpdateButton");
		Assert.True(app.Until(() => !Shown("UserAccountLPPanel") && (string)demo["_login"] == "demo3"));
		// The panel masks the password with asterisks, while the user object keeps the real one.
		Assert.Equal(("secret", "***********"), (CUser.Instance.CurrentUser.password, Text("UserAccountPanel/Bind_password")));
	}

	[Fact]
	public void MyAvatarComesFromAPickedPictureOrTheWebcamButNotFromAnotherFile()
	{
		using var app = Start("demo", "demo");
		var png = App.Picture("me.png");
		// A text file under the temporary cache path stands for a file that is not a picture.
		var txt = System.IO.Path.Combine(Application.temporaryCachePath, "me.txt");
		System.IO.File.WriteAllText(txt, "not a picture");
		var demo = User(app, "demo");
		Run("click Account", "click UpdateAvatar", "pick image " + txt);
		// The rejected file shows the error and leaves the avatar file name empty.
		Assert.True(ErrorShown(app, "ERROR_invalid_imageselected") && (string)demo["avatarfilename"] == "");
		Run("click ErrorPanel/CloseButton", "click UpdateAvatar", "pick image " + png);
		var sprite = (dfWebSprite)C("UserAccountPanel/Bind_avatarfilename");
		// The stored name holds a "{base}" placeholder. The sprite's URL is that name with the
		// server's base URL put in its place.
		Assert.True(app.Until(() => (string)demo["avatarfilename"] != "" && sprite.URL == ((string)demo["avatarfilename"]).Replace("{base}", app.Server.BaseUrl)));
		var first = (string)demo["avatarfilename"];
		// The file the server stored keeps the corner colours that App.Corners reads, so the
		// uploaded picture arrived intact.
		Assert.Equal("255,0,0 0,0,255", App.Corners(app.Server.GetFile(first.Replace("{base}", ""))));
		Run("click WebCamButton", "click ToggleVideoPhoto");
		// Taking a photo with the webcam stores a new avatar name different from the picked
		// picture's.
		Assert.True(app.Until(() => (string)demo["avatarfilename"] != first));
		Run("wait 0.5", "click WebCamPanel/CloseButton");
		Assert.True(Closed(app, "WebCamPanel"));
		// With the server stopped the upload fails; the error must show and the waiting panel must
		// close.
		app.Server.Stop();
		Run("click UpdateAvatar", "pick image " + png);
		Assert.True(app.Until(() => Shown("ErrorPanel") && !Shown("WaitingPanel")), "a failed upload is told");
	}

	[Fact]
	public void MyQuotasAreShownAndTheHistoryAndLocationSwitchesAreSaved()
	{
		using var app = Start("demo", "demo");
		App.OpenMenu();
		Run("click MenuPanel/SETTINGS");
		var rows = C("ParametersScrollPanel");
		// The settings screen builds five rows from the fetched parameters.
		Assert.True(app.Until(() => rows.Controls.Count == 5));
		// The contact row is found by its label, localized maxContact; its Value is 100 and its
		// ExtraValue is 1.
		var contacts = rows.Controls.Single(r => r.Find<dfLabel>("Item")?.Text == CTextResources.Instance.getLabel(LabelID.maxContact));
		Assert.Equal(("100", "1", true), (contacts.Find<dfLabel>("Value").Text, contacts.Find<dfLabel>("ExtraValue").Text, contacts.IsVisible));
		Run("check historyOnOff false", "check locationOnOff true", "click UserParametersPanel/SaveButton");
		Assert.True(app.Until(() => !Shown("UserParametersPanel")));
		// WebServer.S reads the record field as a string, "0" for off and "1" for on.
		Assert.Equal(("0", "1"), (IxnoServer.WebServer.S(User(app, "demo"), "_historyOnOff"), IxnoServer.WebServer.S(User(app, "demo"), "_locationOnOff")));
		App.OpenMenu();
		Run("click MenuPanel/SETTINGS");
		// Reopening reloads the rows with the saved location switch checked.
		Assert.True(app.Until(() => rows.Controls.Count == 5 && ((dfCheckbox)C("locationOnOff")).IsChecked));
		Run("check locationOnOff false", "click UserParametersPanel/SaveButton");
		Assert.True(app.Until(() => IxnoServer.WebServer.S(User(app, "demo"), "_locationOnOff") == "0" && !Shown("UserParametersPanel")));
		app.Server.Stop();
		App.OpenMenu();
		Run("click MenuPanel/SETTINGS");
		// With the server stopped the fetch fails: the error shows, the panel stays open and no
		// rows are built.
		Assert.True(app.Until(() => Shown("ErrorPanel") && Shown("UserParametersPanel")) && rows.Controls.Count == 0);
	}

	[Fact]
	public void TheLeftMenuFollowsLoginAndLogout()
	{
		using var app = Start();
		// Visible children of MenuPanel whose names are all upper case, leaving out INFO; these
		// are the menu entries.
		string[] Items() => C("MenuPanel").Controls.Where(c => c.IsShown).Select(c => c.name).Where(n => n.ToUpper() == n && n != "INFO").ToArray();
		Assert.Equal(new[] { "ABOUT", "LEGAL", "AGREEMENT", "HELP", "REGISTRATION", "CONNECTION" }, Items());
		LogIn("demo", "demo");
		Assert.True(app.Until(() => CUser.Instance.IsConnected && !Shown("LoginPanel")));
		App.OpenMenu();
		// After login, SETTINGS, PROFIL and DECONNECTION replace REGISTRATION and CONNECTION.
		Assert.True(app.Until(() => Items().SequenceEqual(new[] { "ABOUT", "LEGAL", "AGREEMENT", "HELP", "SETTINGS", "PROFIL", "DECONNECTION" })));
		Run("click MenuPanel/PROFIL");
		Assert.True(app.Until(() => Shown("UserAccountPanel")));
		Run("click UserAccountPanel/CloseButton");
		App.OpenMenu();
		Run("click MenuPanel/DECONNECTION", "click ValidateButton");
		Assert.True(app.Until(() => !CUser.Instance.IsConnected));
		App.OpenMenu();
		Assert.True(app.Until(() => Items().Contains("CONNECTION") && !Items().Contains("DECONNECTION")));
	}

	[Fact]
	public void AClosingButtonClosesOnlyItsOwnDialog()
	{
		using var app = Start();
		// The login and about dialogs are open together, so closing one must leave the other
		// shown.
		Run("click Login");
		App.OpenMenu();
		Run("click MenuPanel/ABOUT");
		Assert.True(app.Until(() => Shown("AboutPanel") && Shown("LoginPanel")));
		Run("click AboutPanel/CloseButton");
		Assert.True(Closed(app, "AboutPanel"));
		Assert.True(Shown("LoginPanel"));
	}
}

using System.Linq;
using IXNOTOR;
using Xunit;

public class TextTests
{
	static void Run(params string[] lines) { foreach (var l in lines) Player.Program.Run(l); }
	static string Text(string name) => Player.Program.Control(name).Text;
	static string[] MenuItems() => Player.Program.Control("LeftMenu/MenuPanel").GetComponentsInChildren<dfLabel>().Where(l => l.name == "Item").Select(l => l.Text).ToArray();

	[Fact]
	public void ChoosingEnglishTurnsTheWelcomePanelAndTheLeftMenuEnglishWithNoItemUnnamed()
	{
		using var app = new App();
		Assert.True(app.Until(() => app.Root.applicationLaunched && CChannel.Instance.CurrentChannel.doi != CChannel.PUBLIC));
		Assert.Equal(("BIENVENUE", "Cliquez ici pour commencer\n\nN'oubliez pas votre casque"), (Text("WelcomeTitle"), Text("WelcomeButtonText")));
		Assert.Equal(new[] { "À PROPOS", "INFORMATIONS LÉGALES", "CONDITIONS D'UTILISATION", "AIDE", "INSCRIPTION", "CONNEXION" }, MenuItems());
		Assert.True(app.LogIn("demo"));
		Run("select LanguageSelector 1");
		Assert.True(app.Until(() => Text("WelcomeTitle") == "WELCOME"));
		Assert.Equal("Click here to start\n\nDon't forget your headphones", Text("WelcomeButtonText"));
		Run("click WelcomeButton");
		Assert.True(app.Until(() => MenuItems().Length == 7));
		Assert.Equal(new[] { "ABOUT", "LEGAL INFORMATION", "TERMS OF USE", "HELP", "SETTINGS", "PROFILE", "LOG OUT" }, MenuItems());
	}
}

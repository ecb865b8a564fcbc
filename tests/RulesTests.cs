using EVENTS;
using IXNOTOR;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RulesTests
{
	class OtherEvent : GameEvent { }

	[Fact]
	public void EventsReachTheListenersOfTheirTypeUntilRemoved()
	{
		var events = new CEvents();
		int games = 0, others = 0;
		CEvents.EventDelegate<GameEvent> onGame = e => games++;
		events.AddListener(onGame);
		events.AddListener<OtherEvent>(e => others++);
		events.Raise(new GameEvent(GameEventType.Open, "CGuiUser"));
		events.Raise(new OtherEvent());
		Assert.Equal((1, 1), (games, others));
		events.RemoveListener(onGame);
		events.Raise(new GameEvent(GameEventType.Close, "CGuiUser"));
		Assert.Equal(1, games);
	}

	[Fact]
	public void SettingsTakeTheStoredValueOverTheDefault()
	{
		Engine.DataFolder = System.IO.Directory.CreateTempSubdirectory().FullName;
		Assert.Equal(19f, SettingsManager.GetValueFloat(Settings.MAP_MAXZOOM));
		PlayerPrefs.SetString("WebService_BaseUrl", "http://127.0.0.1:1");
		Assert.Equal("http://127.0.0.1:1", SettingsManager.GetValue(Settings.WEBSERVICE_BASEURL));
	}

	[Fact]
	public void AnErrorIsReportedOnceForItsActionAndResetClearsIt()
	{
		var errors = CError.Instance;
		errors.PushError("no network", "listChannel");
		Assert.False(errors.IsError("getChannel"));
		Assert.True(errors.IsError("listChannel"));
		Assert.Equal("no network", errors.getErrorMessage("listChannel"));
		errors.PushError("again", "listChannel");
		errors.ResetError("listChannel");
		Assert.False(errors.IsError("listChannel"));
	}
}

using System.Linq;
using UnityEngine;
using Xunit;

public class TitleTests
{
	[Fact]
	public void FirstStartEndsInLobbyAsNewGuestAndSecondStartIsTheSameUser()
	{
		int before = GameHarness.Server.Game.users.Count;
		GameHarness.StartToLobby();
		Assert.Equal("Episode", UnityHost.ActiveScene);
		Assert.Equal(before + 1, GameHarness.Server.Game.users.Count);
		Assert.Equal(new[] { "btn_Ok", "btn_GSLogin", "btn_SystemOK", "btn_AgreeAll" }, GameHarness.Answered.Distinct());
		long id = GlobalDataManager.UserData.userID;
		Assert.Equal(id, GameHarness.Server.Game.users.Last().userId);

		GameHarness.StartToLobby(UnityHost.DataPath);
		Assert.Equal(before + 1, GameHarness.Server.Game.users.Count);
		Assert.Equal(id, GlobalDataManager.UserData.userID);
		Assert.All(GameHarness.Answered, b => Assert.Equal("Skip", b));
	}
}

// Job 1: splash, save loaded, intro on the first launch, then the map; the main menu later.
using System;
using System.IO;
using Example;
using Xunit;

namespace Tests
{
	public class LaunchTests
	{
		[Fact]
		public void FirstLaunchShowsIntroThenMapAndLaterLaunchesTheMainMenu()
		{
			string data = Path.Combine(Path.GetTempPath(), "launch" + Guid.NewGuid());
			GameStart start = new GameStart(data);
			Assert.Equal("INIT", start.State);
			start.Run("wait 1");
			Assert.Equal("INTRO", start.State);
			for (int i = 0; i < 10 && start.State == "INTRO"; i++)
			{
				start.Run("click Button_Next");
			}
			start.Run("wait 1");
			Assert.Equal("PLANET_SELECTION", start.State);

			start = new GameStart(data);
			start.Run("wait 1");
			Assert.Equal("MAIN_MENU", start.State);
			Assert.True(start.Game.Player.PersistentData.IntroWatched);
		}
	}
}

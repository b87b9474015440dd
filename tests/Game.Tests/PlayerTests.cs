using System.IO;
using Xunit;

namespace Game.Tests
{
    public class PlayerTests
    {
        // The program's start as the README gives it (the Player, no terminal): the launch opens a session on the in-process game
        // server, downloads the content, writes the save and goes to the intro level; a second start finds that save.
        [Fact]
        public void PlayerRunsTheLaunchAndASecondStartFindsTheSave()
        {
            string data = TestSupport.Begin();
            string[] args = { "--play", "--data", data, "--port", "0", "--time-limit", "60" };

            Assert.Equal(0, global::Player.Program.Run(args));
            Assert.False(string.IsNullOrEmpty(Main.instance.backendManager.uid));
            Assert.True(File.Exists(Path.Combine(data, "content", "data", "levels", "intro_01.json")));
            string save = Main.instance.saveGameSettings.saveGameFullPath;
            Assert.True(new FileInfo(save).Length > 0);
            Assert.True(PlayerProgress.instance.isFirstSession);
            Assert.False(PlayerProgress.instance.hasSeenIntro);

            Assert.Equal(0, global::Player.Program.Run(args));
            Assert.False(PlayerProgress.instance.isFirstSession);
        }
    }
}

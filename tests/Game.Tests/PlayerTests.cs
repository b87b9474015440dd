using System.IO;
using SoltaVex.Services.Localization;
using SoltaVex.Services.Mentor;
using SoltaVex.Services.VideoAds;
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

            FreshProcess();
            Assert.Equal(0, global::Player.Program.Run(args));
            Assert.False(string.IsNullOrEmpty(Main.instance.backendManager.uid));
            Assert.True(File.Exists(Path.Combine(data, "content", "data", "levels", "intro_01.json")));
            Assert.True(new FileInfo(Main.instance.saveGameSettings.saveGameFullPath).Length > 0);
            Assert.True(PlayerProgress.instance.isFirstSession);
            Assert.False(PlayerProgress.instance.hasSeenIntro);

            FreshProcess();
            Assert.Equal(0, global::Player.Program.Run(args));
            Assert.False(PlayerProgress.instance.isFirstSession);
        }

        // Each start of the app is a new process: the statics the launch fills (other tests fill them too) start empty.
        static void FreshProcess()
        {
            foreach (var type in new[] { typeof(ContentManager), typeof(PersistentStore), typeof(PlayerProgress), typeof(Inventory), typeof(FacebookService),
                typeof(TimeController), typeof(DailyRewardManager), typeof(LeaderboardManager), typeof(UISettings), typeof(VideoAds), typeof(Mentor), typeof(LocalizationManager) })
                TestSupport.Set(type, "_instance", null);
            foreach (var cache in new[] { "_coreCampaignCache", "_specialCampaignCache", "_weeklyCampaignCache", "_editorCampaignCache" })
                TestSupport.Set(typeof(Campaign), cache, null);
            TestSupport.Set(typeof(GameSettings), "_mainCache", null);
            TestSupport.Set(typeof(StreamingAssetsCatalogue), "_mainCache", null);
            JSONSettingsProxy.ClearLoadedSettings();
        }
    }
}

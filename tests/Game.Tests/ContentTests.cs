/*
 * Tests ContentManager downloading baked game data and asset bundles from the test server, then
 * serving files and bundles. The constructor writes the server's content: a baked data file
 * holding one level, two zipped bundles each holding one text entry, and a server manifest with
 * timestamp 5. StartOnline opens a session and writes the Remote manifest, which most checks need
 * first. Download blocks until either callback fires and returns "done" or the error text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 4: downloadable content (baked game data and bundles) from the game server stand-in, through ContentManager.</summary>
    public class ContentTests : BackendTestBase
    {
        /// <summary>
        /// The only level file in the baked data; tests compare served text against it.
        /// </summary>
        const string Level = "{\"_name\":\"l1\",\"rows\":7}";

        public ContentTests()
        {
            new GameObject("MentorManager").AddComponent<MentorManager>(); // the scene's analytics, which the download queue reports to
            // The level is stored Base64-encoded from its UTF-8 bytes, and Bake turns the entry
            // list into the file text.
            var baked = new UnbakedGameData { bakedFiles = new List<UnbakedGameData.BakedFileEntry> {
                new UnbakedGameData.BakedFileEntry { path = "levels/l1.json", contentB64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(Level)) } } };
            File.WriteAllText(Path.Combine(contentFolder, "bakedGameData.txt"), UnbakedGameData.Bake(baked));
            Directory.CreateDirectory(Path.Combine(contentFolder, "bundles"));
            // Each bundle is a zip holding english.txt with "hello from <bundle>", later loaded as
            // the asset "english".
            foreach (var bundle in new[] { "localization", "world1" })
                using (var zip = ZipFile.Open(Path.Combine(contentFolder, "bundles", bundle), ZipArchiveMode.Create))
                using (var writer = new StreamWriter(zip.CreateEntry("english.txt").Open()))
                    writer.Write("hello from " + bundle);
            // Baked data timestamp 5, with one version number per bundle; later tests rewrite it
            // to move the server ahead.
            WriteServerManifest(5, ("localization", 3), ("world1", 4));
        }

        /// <summary>
        /// Read fresh on every use, because a test clears the singleton to simulate a new launch.
        /// </summary>
        ContentManager content { get { return ContentManager.instance; } }

        /// <summary>As Main.StartGameOnline: a session, then the Remote manifest written.</summary>
        void StartOnline()
        {
            content.WriteContentManifest(ContentManifestType.Remote, StartSession());
        }

        string Download(bool bakedData, params string[] bundles)
        {
            string result = null;
            // The progress callback is ignored; result stays null until success or failure.
            content.Download(bakedData, bundles, () => result = "done", e => result = e, p => { });
            Wait(() => result != null);
            return result;
        }

        [Fact]
        public void Download_FetchesBakedDataAndABundle_ThenServesTheirFilesAndAssets()
        {
            StartOnline();
            Assert.True(content.DoesBakedGameDataNeedDownload());
            server.BadETagsToSend = 1; // a corrupted download is fetched again

            Assert.Equal("done", Download(true, "localization"));

            Assert.Equal(Level, content.GetTextForFile("levels/l1.json"));
            var bundle = content.GetAssetBundle("localization");
            Assert.Equal("hello from localization", bundle.LoadAsset<TextAsset>("english").text);
            bundle.Unload(false);
            UnityEngine.Object[] assets = null;
            // The bundle is unloaded inside the callback, after its assets are taken.
            content.LoadAllAssetBundleAssetsAsync("localization", (b, a) => { assets = a; b.Unload(false); });
            Wait(() => assets != null);
            Assert.Single(assets);

            TestSupport.Set(typeof(ContentManager), "_instance", null); // the next launch reads the saved Local manifest
            Assert.False(content.DoesBakedGameDataNeedDownload());
            Assert.Equal(Level, content.GetTextForFile("levels/l1.json"));
            Assert.Equal("done", Download(false)); // nothing to fetch
        }

        [Fact]
        public void Download_ReportsCorruptBakedDataRepeatedBadChecksumsAndBundlesTheServerDoesNotOffer()
        {
            StartOnline();
            // The server's baked file is overwritten with text that is not baked data.
            File.WriteAllText(Path.Combine(contentFolder, "bakedGameData.txt"), "not baked data");
            Assert.NotEqual("done", Download(true));
            Assert.Empty(content.GetContentManifest(ContentManifestType.Local).rawGameData); // left as it was
            Assert.True(content.DoesBakedGameDataNeedDownload());

            // Four bad checksums are one more than the retry limit the error message reports.
            server.BadETagsToSend = 4;
            Assert.Equal("Checksum failed 3 times", Download(false, "localization"));
            // The baked data still has not arrived, so the bundle still waits on it.
            Assert.Equal(BundleAccessRequiredAction.DownloadBakedContent, content.GetRequiredActionForBundle("localization"));

            // The error text names the bundle the server does not list.
            Assert.Contains("world9", Download(false, "world9"));
        }

        [Fact]
        public void GetRequiredActionForBundle_ByLocalAndRemoteManifests()
        {
            // A copy shipped with the build, which serves while offline.
            IncludeInBuild("bundles/localization", "");
            Assert.Equal(BundleAccessRequiredAction.None, content.GetRequiredActionForBundle("localization")); // offline: the build's copy
            Assert.Equal(BundleAccessRequiredAction.ComeOnline, content.GetRequiredActionForBundle("world1"));

            StartOnline();
            // Online with no baked data yet, a listed bundle first needs the baked content; an
            // unlisted one waits for an update.
            Assert.Equal(BundleAccessRequiredAction.DownloadBakedContent, content.GetRequiredActionForBundle("world1"));
            Assert.Equal(BundleAccessRequiredAction.WaitForUpdate, content.GetRequiredActionForBundle("world9"));

            Download(true);
            Assert.Equal(BundleAccessRequiredAction.Download, content.GetRequiredActionForBundle("world1"));
            Assert.Equal(BundleAccessRequiredAction.Download, content.GetRequiredActionForBundle("localization"));

            Download(false, "world1");
            Assert.Equal(BundleAccessRequiredAction.None, content.GetRequiredActionForBundle("world1"));
            // A newer server manifest with a newer world1 makes the downloaded copy out of date.
            WriteServerManifest(6, ("localization", 3), ("world1", 6));
            StartOnline();
            Assert.Equal(BundleAccessRequiredAction.DownloadBakedContent, content.GetRequiredActionForBundle("world1"));
            // With the server stopped, a failing save is what makes the backend go offline; the
            // wait lasts until its error arrives.
            server.Stop();
            string error = null;
            backend.SaveGame("", () => { }, e => error = e);
            Wait(() => error != null);
            Assert.Equal(BundleAccessRequiredAction.None, content.GetRequiredActionForBundle("world1")); // offline the older copy serves
        }

        [Fact]
        public void ClearDownloadedContent_LeavesOnlyWhatTheBuildIncludes()
        {
            // The build's copy differs from the downloaded one (5 rows against 7), so the served
            // text shows which copy is used.
            IncludeInBuild("levels/l1.json", "{\"_name\":\"l1\",\"rows\":5}");
            StartOnline();
            Download(true, "world1");

            content.ClearDownloadedContent();

            Assert.Empty(content.GetContentManifest(ContentManifestType.Local).rawGameData);
            Assert.Equal("{\"_name\":\"l1\",\"rows\":5}", content.GetTextForFile("levels/l1.json"));
            Assert.True(content.DoesBakedGameDataNeedDownload());
            Assert.Equal(BundleAccessRequiredAction.DownloadBakedContent, content.GetRequiredActionForBundle("world1"));
            Assert.Empty(content.GetContentManifest(ContentManifestType.Local).bundles);
        }

        [Fact]
        public void NewContentCheck_ReportsAChangedManifestOnceAPlayerCallSawANewVersion()
        {
            StartOnline();
            bool? isNew = null;
            backend.DownloadNewContentManifest(n => isNew = n, () => Assert.Fail("upgrade"), e => Assert.Fail(e));
            // Checked without waiting, so with an unchanged manifest the callback runs before the
            // call returns.
            Assert.False(isNew);

            // The server moves to timestamp 9; SaveGame is the player call that sees the new
            // version.
            WriteServerManifest(9, ("localization", 3), ("world1", 4));
            bool saved = false;
            backend.SaveGame("", () => saved = true, e => Assert.Fail(e));
            Wait(() => saved);

            isNew = null;
            backend.DownloadNewContentManifest(n => isNew = n, () => Assert.Fail("upgrade"), e => Assert.Fail(e));
            Wait(() => isNew != null);
            Assert.True(isNew);
            // The new Remote manifest has been stored, so the baked data is out of date again.
            Assert.Equal(9, content.GetContentManifest(ContentManifestType.Remote).bakedGameData.timestamp);
            Assert.True(content.DoesBakedGameDataNeedDownload());
        }
    }
}

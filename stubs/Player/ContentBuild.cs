// Stand-in for the Unity player's build pipeline, the part that makes the downloadable content: the content source under
// Assets/Content is built into the folder the game server stand-in serves (see stubs/GameServer/Server.cs):
//   data/<path>           every game data file, baked into one file with the game's own UnbakedGameData.Bake -> bakedGameData.txt
//   bundles/<name>/...    each folder an asset bundle, packed in the AssetBundle stand-in's format (a zip) -> bundles/<name>
//   manifest.json         what is offered; each timestamp is the newest write time (Unix seconds) of the files that went in,
//                         so unchanged content keeps its timestamp and a second start downloads nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using Debug = UnityEngine.Debug;

namespace Player
{
    public static class ContentBuild
    {
        public static void Build(string sourceFolder, string contentFolder)
        {
            // Built afresh each time: what the source no longer holds is no longer offered.
            if (Directory.Exists(contentFolder)) Directory.Delete(contentFolder, true);
            Directory.CreateDirectory(Path.Combine(contentFolder, "bundles"));

            string dataFolder = Path.Combine(sourceFolder, "data");
            var dataFiles = Directory.GetFiles(dataFolder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).ToList();
            var gameData = new UnbakedGameData
            {
                bakedFiles = dataFiles.Select(f => new UnbakedGameData.BakedFileEntry
                {
                    path = Path.GetRelativePath(dataFolder, f).Replace('\\', '/'),
                    contentB64 = Convert.ToBase64String(File.ReadAllBytes(f)),
                }).ToList()
            };
            File.WriteAllText(Path.Combine(contentFolder, "bakedGameData.txt"), UnbakedGameData.Bake(gameData));

            var bundles = new JArray();
            foreach (string bundleFolder in Directory.GetDirectories(Path.Combine(sourceFolder, "bundles")).OrderBy(f => f, StringComparer.Ordinal))
            {
                string name = Path.GetFileName(bundleFolder);
                ZipFile.CreateFromDirectory(bundleFolder, Path.Combine(contentFolder, "bundles", name));
                bundles.Add(new JObject { ["bundleName"] = name, ["path"] = "bundles/" + name, ["timestamp"] = Timestamp(Directory.GetFiles(bundleFolder, "*", SearchOption.AllDirectories)) });
            }

            var manifest = new JObject
            {
                ["bakedGameDataInfo"] = new JObject { ["path"] = "bakedGameData.txt", ["timestamp"] = Timestamp(dataFiles) },
                ["bundlesInfo"] = bundles,
            };
            File.WriteAllText(Path.Combine(contentFolder, "manifest.json"), manifest.ToString());
            Debug.Log("Player: built the content: baked game data (" + dataFiles.Count + " files, timestamp " + manifest["bakedGameDataInfo"]["timestamp"]
                + "), bundles " + string.Join(", ", bundles.Select(b => (string)b["bundleName"] + " (" + b["timestamp"] + ")")));
        }

        static int Timestamp(IEnumerable<string> files)
        {
            return (int)files.Max(f => new DateTimeOffset(File.GetLastWriteTimeUtc(f)).ToUnixTimeSeconds());
        }
    }
}

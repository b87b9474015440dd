// Stand-in for the Unity engine (UnityEngine): PlayerPrefs kept in a JSON file, Application.persistentDataPath/PlayerPrefs.json.
// Every change is written at once (Save writes too); the file is read again when persistentDataPath changes.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static string _file;
        static Dictionary<string, object> _values = new Dictionary<string, object>();

        static Dictionary<string, object> Values
        {
            get
            {
                var file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (file != _file)
                {
                    _file = file;
                    _values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file)) : new Dictionary<string, object>();
                }
                return _values;
            }
        }

        public static void Save()
        {
            var values = Values;
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.WriteAllText(_file, JsonConvert.SerializeObject(values));
        }
    }
}

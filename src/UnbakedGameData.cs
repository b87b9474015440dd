/*
 * Converts game data holding path and base64-content file entries to and from a compact string.
 * Bake serializes to JSON with JsonUtility, UTF-8 encodes it, deflates it and base64-encodes the
 * bytes; Unbake reverses each step in the opposite order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.IO;
using Unity.IO.Compression;

[Serializable]
public class UnbakedGameData
{
    [Serializable]
    public class BakedFileEntry
    {
        public string path;
        public string contentB64;
    }
    public List<BakedFileEntry> bakedFiles;

    public static string Bake(UnbakedGameData gameData)
    {
        var jsonStr = JsonUtility.ToJson(gameData);
        byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(jsonStr);
        MemoryStream jsonBytesStream = new MemoryStream(jsonBytes);

        byte[] compressed;
        byte[] buffer = new byte[512];
        using (MemoryStream ms = new MemoryStream())
        {
            using (DeflateStream stream = new DeflateStream(ms, CompressionMode.Compress))
            {
                int bytes;

                while ((bytes = jsonBytesStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    stream.Write(buffer, 0, bytes);
                }
                // Closing the deflate stream first flushes its final compressed block into ms, so
                // ms.ToArray is read only after this.
                stream.Close();
                compressed = ms.ToArray();
            }
        }
        return Convert.ToBase64String(compressed);
    }
    public static UnbakedGameData Unbake(string text)
    {
        // Text that is not valid base64 throws FormatException here.
        byte[] bytes = Convert.FromBase64String(text);
        string jsonString;
        byte[] buffer = new byte[512];
        using (MemoryStream ms = new MemoryStream())
        {
            using (DeflateStream stream = new DeflateStream(new MemoryStream(bytes), CompressionMode.Decompress))
            {
                int bytesStreamed;
                // Reads 512 bytes at a time until the decompressor returns 0, collecting the whole
                // JSON before decoding it as UTF-8.
                while ((bytesStreamed = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, bytesStreamed);
                }
                jsonString = System.Text.Encoding.UTF8.GetString(ms.ToArray());
            }
        }
        return (JsonUtility.FromJson<UnbakedGameData>(jsonString));
    }
}

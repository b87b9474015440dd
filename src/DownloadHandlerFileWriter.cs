/*
 * Streams a UnityWebRequest download to disk. Chunks arrive through ReceiveData and are appended
 * to a ".tmp" file beside the target. CompleteContent closes that file and moves it over the final
 * path, and GetData reads the finished file back once the request is done. The writer opens on the
 * first chunk and is shared across calls until completion.
 */
using System.IO;
using UnityEngine.Networking;

/// <summary>
/// Download handler that streams the received data into a temporary file
/// and moves it to its final location once the download completes.
/// </summary>
public class DownloadHandlerFileWriter : DownloadHandlerScript
{
    private string _finalDownloadPath;
    private string _tempDownloadPath;
    private BinaryWriter _binaryWriter;

    public DownloadHandlerFileWriter(string downloadPath)
    {
        _finalDownloadPath = downloadPath;
        // The target directory is created up front so the temp file can be opened later.
        Directory.CreateDirectory(Path.GetDirectoryName(_finalDownloadPath));
        _tempDownloadPath = downloadPath + ".tmp";
    }

    protected override bool ReceiveData(byte[] data, int dataLength)
    {
        if (_binaryWriter == null)
        {
            // FileMode.Create truncates any temp file left over from an earlier attempt.
            _binaryWriter = new BinaryWriter(new FileStream(_tempDownloadPath, FileMode.Create, FileAccess.Write));
        }

        _binaryWriter.Write(data, 0, dataLength);
        return true;
    }

    protected override void CompleteContent()
    {
        if (_binaryWriter != null)
        {
            _binaryWriter.Close();
            _binaryWriter = null;
        }

        // File.Move fails if the destination already exists, so any older copy is deleted first.
        if (File.Exists(_finalDownloadPath))
        {
            File.Delete(_finalDownloadPath);
        }

        File.Move(_tempDownloadPath, _finalDownloadPath);
    }

    protected override byte[] GetData()
    {
        if (isDone)
        {
            return File.ReadAllBytes(_finalDownloadPath);
        }

        return null;
    }
}

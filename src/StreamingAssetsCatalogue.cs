/*
 * Answers whether a path is listed in a text catalogue of streaming assets. The catalogue is
 * loaded from Resources on first use and cached for later calls.
 */
using System.Linq;
using System.IO;
using UnityEngine;

public class StreamingAssetsCatalogue
{
	private const string CataloguePath = "streamingAssetsCatalogue.txt";

	static StreamingAssetsCatalogue _mainCache;

	[SerializeField]
	string[] _files;
	
	static StreamingAssetsCatalogue _main
	{
		get
        {
			if (_mainCache == null)
            {
				_mainCache = new StreamingAssetsCatalogue();
				// Resources.Load takes names without extension, so the .txt suffix is stripped.
				TextAsset textAsset = Resources.Load<TextAsset>(Path.GetFileNameWithoutExtension(CataloguePath));
				// Each line becomes one entry, and lookups compare whole strings exactly.
				_mainCache._files = textAsset.text.Split('\n');
			}
			return _mainCache;
		}
	}

	public static bool StreamingAssetExistsInCatalogue(string streamingAssetsPath)
    {
		return _main._files.Contains(streamingAssetsPath);
	}
}

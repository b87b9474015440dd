/*
 * Test double for ContentManager that exposes its internal download routine publicly. A test can
 * then supply its own download queue and its own local and remote manifests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MockContentManager : ContentManager
{
    public MockContentManager() : base()
    {
    }

    public void Test_Download(bool bakedData, IEnumerable<string> bundleNames, Action onComplete, Action<string> onError, Action<float> onProgress, IContentDownloadQueue contentDownloadQueue, IContentManifest localContent, IContentManifest remoteContent)
    {
        // All arguments pass straight through unchanged.
        DownloadInternal(bakedData, bundleNames, onComplete, onError, onProgress, contentDownloadQueue, localContent, remoteContent);
    }
}

using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SoltaVex.Core;
using System.Linq;

/// <summary>
/// Runs queued downloads one after another into temp files, then calls every handler in order and
/// deletes the temp files.
/// </summary>
public class ContentDownloadQueue : IContentDownloadQueue
{
    private const string TempContentDownloadPath = "tempDownload";

    private Task _downloadTask;
    private Queue<ContentDownload> _contentDownloads = new Queue<ContentDownload>();

    public static string tempDownloadContentRoot
    {
        get
        {
            return Path.Combine(Application.persistentDataPath, TempContentDownloadPath);
        }
    }

    public delegate void OnContentDownloadedHandler(string downloadPath);

    public ContentDownloadQueue() { }

    public void AddDownload(string contentId, string remoteLocation, OnContentDownloadedHandler onDownload)
    {
        // The coroutine reads the queue as it runs, so adding entries mid-run would skew the
        // progress total.
        if (_downloadTask != null && _downloadTask.Running)
        {
            throw new InvalidOperationException("Cannot add a download to a running queue.");
        }

        ContentDownload contentDownload = new ContentDownload
        {
            contentId = contentId,
            remoteLocation = remoteLocation,
            downloadLocation = Path.Combine(tempDownloadContentRoot, Guid.NewGuid().ToString()),
            onDownloadHandler = onDownload
        };

        _contentDownloads.Enqueue(contentDownload);
    }

    /// <summary>
    /// Adds an entry with no remote location, so its callback runs in queue order without a
    /// download.
    /// </summary>
    public void AddOperation(Action complete)
    {
        ContentDownload contentDownload = new ContentDownload
        {
            onDownloadHandler = (path) => { complete(); }
        };
        _contentDownloads.Enqueue(contentDownload);
    }

    public virtual void Run(Action onAllComplete, Action<string> onError, Action<float> onProgress)
    {
        // Running an empty queue reports progress 0 and then completes at once; totalFiles is 0
        // but the division only runs inside the loop.
        _downloadTask = new Task(DownloadQueueCoroutine(onAllComplete, onError, onProgress), true);
    }

    /// <summary>
    /// Progress is weighted equally per entry. For example, with 4 entries, 2 done and the third at
    /// 50%, the reported progress is 0.5 + 0.5 * 0.25 = 0.625.
    /// </summary>
    protected IEnumerator DownloadQueueCoroutine(Action onAllComplete, Action<string> onError, Action<float> onProgress)
    {
        //for progress tracking
        int totalFiles = _contentDownloads.Count;
        List<ContentDownload> downloadedFiles = new List<ContentDownload>();

        onProgress(0f);

        while (_contentDownloads.Count > 0)
        {
            //we want to know where we are at, in terms for 0-1, while considering how many files we have totally downloaded.
            float completedProgress = ((float)downloadedFiles.Count / (float)totalFiles);

            //update progress
            onProgress(completedProgress);

            ContentDownload downloadingFile = _contentDownloads.Dequeue();

            //some queue entries might be a null (or empty remote location), while
            //still being wanted as a bookend of operations.
            //here we just skip the entry
            if (String.IsNullOrEmpty(downloadingFile.remoteLocation) || String.IsNullOrEmpty(downloadingFile.downloadLocation))
            {
                // Counts toward progress and keeps its place in the list, so its handler still
                // fires in order at the end.
                downloadedFiles.Add(downloadingFile);
                continue;
            }

            //immediate returns from DownloadFile will break the iterator
            //prematurely, so to avoid that, we have to do it with flags and
            //a wait.
            bool downloaded = false;
            bool failed = false;
            string error = String.Empty;

            //do the download
            DownloadFile(downloadingFile.remoteLocation, downloadingFile.downloadLocation, downloadingFile.contentId,
                         () => 
                         {
                             downloaded = true;
                         },
                         (downloadError) =>
                         {
                             failed = true;
                             error = downloadError;
                         },
                         (downloadProgress) =>
                         {
                             float totalDownloadProgress = downloadProgress * (1f / totalFiles);

                             //we want to add the last downloaded file total percentage to the current file
                             onProgress(completedProgress + totalDownloadProgress);
                         });

            //wait till the earlier async operation sets a flag for us to continue
            yield return new WaitUntil(() => (downloaded || failed));

            // Added before checking for failure so the partly written file of the failed entry is
            // deleted too.
            downloadedFiles.Add(downloadingFile);

            if (failed)
            {
                onError(error);

                //if we fail, we want to clean up the downloaded files
                DeleteTempFiles(downloadedFiles.Select(x => x.downloadLocation));
                _contentDownloads.Clear();
                // Handlers of entries that already succeeded are never called when a later entry
                // fails.
                yield break;
            }
        }

        try
        {
            foreach (ContentDownload download in downloadedFiles)
            {
                // Handlers run only after every download has succeeded; an exception in one skips
                // the rest, the cleanup, and onAllComplete.
                download.onDownloadHandler(download.downloadLocation);
            }
            //we want to clean up the files after we have finished with them
            //but before we return control to the completion handler
            //mainly because we shouldn't rely on something preserving details
            //on a set of files only we care about
            DeleteTempFiles(downloadedFiles.Select(x => x.downloadLocation));
            onAllComplete();
        }
        catch (Exception e)
        {
            onError(e.Message);
        }
    }

    /// <summary>
    /// Performs the actual downloading of the given file
    /// we've chosen to return file locations, rather than locking this module into a string-return
    /// it can always be overloaded to change that behavior, though we don't expect that to be the case
    /// </summary>
    /// <param name="remotePath"></param>
    /// <param name="downloadPath"></param>
    /// <param name="onComplete"></param>
    /// <param name="onError"></param>
    /// <param name="onProgress"></param>
    /// <returns></returns>
    protected virtual void DownloadFile(string remotePath, string downloadPath, string contentId, Action onComplete, Action<string> onError, Action<float> onProgress)
    {
        DateTime downloadBeginTime = DateTime.UtcNow;
        // Reports timing and errors to MentorManager before passing the result on to the queue.
        Main.instance.backendManager.DownloadContentFile(remotePath, downloadPath,
                                                                () =>
                                                                {
                                                                    TimeSpan downloadTime = (DateTime.UtcNow - downloadBeginTime);
                                                                    MentorManager.instance.SendEvent(new DownloadContentEvent(contentId, (int)downloadTime.TotalMilliseconds));
                                                                    onComplete();
                                                                }, 
                                                                (code, downloadError) => 
                                                                {
                                                                    MentorManager.instance.SendEvent(new SoltaVex.Services.Mentor.ErrorEvent(String.Empty, "content_download_error", downloadError, downloadPath, contentId, String.Empty));
                                                                    onError(downloadError); 
                                                                },
                                                                onProgress);
    }

    /// <summary>
    /// Cleans up all the temporary files left after the download completes
    /// can be overloaded if you desire to not
    /// </summary>
    /// <param name="paths"></param>
    protected virtual void DeleteTempFiles(IEnumerable<string> paths)
    {
        foreach (string file in paths)
        {
            // Skips operation-only entries, which have no download location; File.Delete does
            // nothing when the file is missing.
            if (!String.IsNullOrEmpty(file))
            {
                File.Delete(file);
            }
        }
    }

    /// <summary>
    /// tasteful helper class
    /// </summary>
    class ContentDownload
    {
        public string contentId;
        public string remoteLocation;
        public string downloadLocation;
        public OnContentDownloadedHandler onDownloadHandler;
    }
}

/*
 * Test base for ContentDownloadQueue. It routes file downloads and temp-file deletion to abstract
 * mock methods and runs the queue's coroutine synchronously.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public abstract class MockDownloadQueue : ContentDownloadQueue
{
    public abstract void MockDownloadFile(string remotePath, string downloadPath, string contentId,
        Action onComplete, Action<string> onError, Action<float> onProgress);

    public abstract void MockDeleteTempFiles(IEnumerable<string> paths);

    /// <summary>
    /// Sealed so that subclasses supply only the Mock methods.
    /// </summary>
    protected sealed override void DownloadFile(string remotePath, string downloadPath, string contentId,
        Action onComplete, Action<string> onError, Action<float> onProgress)
    {
        MockDownloadFile(remotePath, downloadPath, contentId, onComplete, onError, onProgress);
    }

    protected sealed override void DeleteTempFiles(IEnumerable<string> paths)
    {
        MockDeleteTempFiles(paths);
    }

    public sealed override void Run(Action onAllComplete, Action<string> onError, Action<float> onProgress)
    {
        // The coroutine is stepped in a tight loop without waiting on frames, so Run returns only
        // after the queue has finished. Anything the coroutine yields is ignored.
        IEnumerator routine = DownloadQueueCoroutine(onAllComplete, onError, onProgress);

        while (routine.MoveNext()) ;
    }
}

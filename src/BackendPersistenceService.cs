/*
 * Sends save reads and writes to the backend manager through a queue, running one queued action at
 * a time from a coroutine. Each load or save sets _isBusy and its backend callback clears it, so
 * the next action starts only after the previous request reports success or error. When the
 * backend becomes alive, a full store write is queued.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BackendPersistenceService : JSONStoreService
{
  private bool _isBusy;
  private Queue<Action> _actionQueue;

  public BackendPersistenceService() {
    // Subscribing here means Main.instance and its backendManager must already exist when this
    // service is constructed.
    Main.instance.backendManager.OnBecameAlive += HandleBackendBecameAlive;

    _actionQueue = new Queue<Action>();
    new Task(ActionQueueCoroutine(), true);
  }

  private IEnumerator ActionQueueCoroutine() {
    while(true) {
      // Waits one frame at a time while a request is in flight or nothing is queued; this is what
      // keeps backend calls from overlapping.
      while(_isBusy || _actionQueue.Count == 0)
        yield return new WaitForEndOfFrame();

      Action action = _actionQueue.Dequeue();
      if(action != null) {
        action();
      }
    }
  }

  private void HandleBackendBecameAlive() {
    _actionQueue.Enqueue(delegate {
      // Pushes the current in-memory store to the backend as soon as it becomes reachable.
      WriteStore(null, null);
    });
  }

  protected override void ReadFromSource(Action<string> onComplete, Action<LoadError, string> onError) 
  {
    _actionQueue.Enqueue(delegate {
      _isBusy = true;

      Main.instance.backendManager.LoadGame(delegate (string result) {
        _isBusy = false;

        onComplete(result);
      }, delegate(string error) {
        _isBusy = false;

        onError(LoadError.ServiceException, error);
      });
    });
  }

  protected override void WriteToSource(string json, Action onComplete, Action<string> onError)
  {
    _actionQueue.Enqueue(delegate {
      _isBusy = true;

      Main.instance.backendManager.SaveGame(json, delegate {
        _isBusy = false;

        onComplete();
      }, delegate(string error) {
        _isBusy = false;

        onError(error);
      });
    });
  }

  protected override void ClearSource(Action onComplete, Action<string> onError)
  {
    // Note: this is only overwritting the save data. it doesn't actually wipe
    WriteToSource(string.Empty, onComplete, onError);
  }
}

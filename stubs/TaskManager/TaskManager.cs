// Stand-in for the Unity coroutine helper Task / TaskManager: coroutines run on a hidden host object that survives scene loads,
// start on the next frame (MultiTaskTracker's loop relies on no task ending inside Start) and can be stopped and watched.
using System;
using System.Collections;
using UnityEngine;

public class Task
{
    public delegate void FinishedHandler(bool manual);

    /// <summary>Raised when the coroutine ends; manual is true when Stop ended it.</summary>
    public event FinishedHandler Finished;

    private readonly TaskManager.TaskState _task;

    public bool Running { get { return _task.Running; } }

    public Task(IEnumerator c, bool autoStart = true)
    {
        _task = TaskManager.CreateTask(c);
        _task.Finished += manual => { if (Finished != null) Finished(manual); };
        if (autoStart) Start();
    }

    public void Start() { _task.Start(); }
    public void Stop() { _task.Stop(); }
}

public class TaskManager : MonoBehaviour
{
    public class TaskState
    {
        public event Task.FinishedHandler Finished;

        private readonly IEnumerator _coroutine;
        private bool _stopped;

        public bool Running { get; private set; }

        public TaskState(IEnumerator c) { _coroutine = c; }

        public Coroutine Start()
        {
            Running = true;
            return host.StartCoroutine(CallWrapper());
        }

        public void Stop() { _stopped = true; Running = false; }

        private IEnumerator CallWrapper()
        {
            yield return null;
            while (Running)
            {
                bool more;
                try { more = _coroutine != null && _coroutine.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); more = false; }
                if (more) yield return _coroutine.Current;
                else Running = false;
            }
            if (Finished != null) Finished(_stopped);
        }
    }

    private static TaskManager _host;

    private static TaskManager host
    {
        get
        {
            if (_host == null)
            {
                var go = new GameObject("TaskManager");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                _host = go.AddComponent<TaskManager>();
            }
            return _host;
        }
    }

    public static TaskState CreateTask(IEnumerator coroutine) { return new TaskState(coroutine); }
}

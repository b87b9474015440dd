/*
 * A process-wide registry that links keyed objects to one or more persistence services. Initialize
 * sets the services and clears all registrations, so it must run before RegisterObject. Each
 * registration stores closures that read, update and timestamp the object by its key. A read
 * picks, for each object, the service with the newest timestamp for that key, while updates are
 * pushed to every service and WriteAll asks each service to write.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class PersistentStore
{
	private static PersistentStore _instance;
	public static PersistentStore instance { get { return _instance ?? (_instance = new PersistentStore()); } }

	private List<IPersistenceService> _services;
	private Dictionary<object, TrackedObject> _trackedObjects = new Dictionary<object,TrackedObject>();

	public void Initialize(params IPersistenceService[] services)
	{
		_trackedObjects.Clear();
		_services = new List<IPersistenceService>(services);
	}

	public T GetService<T>()
		where T : class, IPersistenceService
	{
    // Returns the first service of type T in Initialize order, or null if there is none.
    IPersistenceService persistenceService = (from service in _services where service is T select service).FirstOrDefault();
    return persistenceService as T;
  }
		
	public void RegisterObject<T>(string key, T obj)
	{
		// The object itself is the dictionary key, so registering the same object twice throws
		// ArgumentException.
		_trackedObjects.Add(obj, new TrackedObject()
		{
			getTimestamp = (service) => service.GetObjectTimestamp(key),
			onRead = (service) => service.ReadObject(key, obj),
			onUpdate = (service) => service.UpdateObject(key, obj),
		});
	}

	public void ReadAll()
	{
		foreach(object obj in _trackedObjects.Keys)
			ReadTrackedObject(obj);
	}

	public void ReadTrackedObject<T>(T obj)
	{
		IPersistenceService service = null;
		DateTime maxTime = new DateTime();

		foreach(IPersistenceService serv in _services)
		{
			// An unregistered object throws KeyNotFoundException here.
			DateTime thisTime = _trackedObjects[obj].getTimestamp(serv);

			// The comparison is strict, so on a tie the earlier service wins; for example,
			// timestamps year 1, T, T pick the second service. With no services, null is passed on
			// and the read fails.
			if(service == null || maxTime < thisTime)
			{
				service = serv;
				maxTime = thisTime;
			}
		}

		_trackedObjects[obj].onRead(service);
	}

	public void UpdateAll()
	{
		foreach(object obj in _trackedObjects.Keys)
			UpdateTrackedObject(obj);
	}

	public void UpdateTrackedObject<T>(T obj)
	{
		foreach(IPersistenceService service in _services)
			_trackedObjects[obj].onUpdate(service);
	}

	public void WriteAll()
	{
		// Every service is asked to write, whether or not anything changed.
		foreach(IPersistenceService service in _services)
			service.Write();
	}

	private class TrackedObject
	{
		public Func<IPersistenceService, DateTime> getTimestamp;
		public Action<IPersistenceService> onUpdate;
		public Action<IPersistenceService> onRead;
	}
}

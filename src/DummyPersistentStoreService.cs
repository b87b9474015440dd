/*
 * Stores nothing: updates and reads are ignored, and every timestamp is the current UTC time.
 */
using System;

public class DummyPersistentStoreService : IPersistenceService
{
  public void Write() {}
  public void UpdateObject<T>(string key, T obj) {}
  public void ReadObject<T>(string key, T target) {}
  public DateTime GetObjectTimestamp(string key) { return DateTime.UtcNow; }
}

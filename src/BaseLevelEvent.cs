/*
 * Analytics event base that adds the level's display number to the campaign and world fields
 * written by BaseWorldEvent.
 */
using Hashtable = System.Collections.Hashtable;

public abstract class BaseLevelEvent : BaseWorldEvent
{
    protected int _levelIndex;

    public BaseLevelEvent(string eventName, LevelReference levelRef) : base(eventName, levelRef != null ? levelRef.worldReference.world : null)
    {
        // A null level reference gives -1 here and a null world in the base, so the event still
        // fills every key.
        _levelIndex = levelRef != null ? levelRef.level.displayNumber : -1;
    }

    public override void AddEventData(Hashtable data)
    {
        base.AddEventData(data);
        data["level_index"] = _levelIndex;
    }
}

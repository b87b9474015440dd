/*
 * Analytics event base that captures the campaign type, world display number and world bundle name
 * once at construction. These values are written into the event's data table whenever it is sent.
 */
using System;

using Hashtable = System.Collections.Hashtable;

public abstract class BaseWorldEvent : SoltaVex.Services.Mentor.MentorEvent
{
    protected string _campaign;
    protected int _worldIndex;
    protected string _worldName;

    public BaseWorldEvent(string eventName, World world) : base(eventName)
    {
        // Without a world, the text fields fall back to "None" and the index to -1.
        _campaign = world != null ? world.campaign.campaignType.ToString() : "None";
        _worldIndex = world != null ? world.displayNumber : -1;
        _worldName = world != null ? world.bundleName : "None";
    }

    public override void AddEventData(Hashtable data)
    {
        base.AddEventData(data);
        data["campaign"] = _campaign;
        data["world_index"] = _worldIndex;
        // Names longer than 32 characters are cut, so a 40-character name keeps characters 0 to
        // 31.
        data["world_name"] = _worldName.Substring(0, Math.Min(32, _worldName.Length));
    }
}

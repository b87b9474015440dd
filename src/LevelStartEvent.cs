/*
 * Analytics event named "levelStart" carrying only the campaign, world and level fields.
 */
using Hashtable = System.Collections.Hashtable;

public class LevelStartEvent : BaseLevelEvent
{
    public LevelStartEvent(LevelReference levelRef) : base("levelStart", levelRef)
    {

    }
}

/// <summary>
/// Index of the sound played within a power-up dragon's sound trigger.
/// </summary>
public enum DragonSoundTrigger
{
    Select = 0,
    Deselect = 1,
    Yawn = 2,
}

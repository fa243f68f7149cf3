namespace Level5
{
    /// <summary>
    /// The closing story. Level 5 plays none: its view controller only names the type.
    /// </summary>
    public class LevelFinishStory : LevelStoryBase
    {
    }
}

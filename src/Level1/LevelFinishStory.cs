namespace Level1
{
    /// <summary>
    /// The closing story. Level 1 plays none: its view controller only names the type.
    /// </summary>
    public class LevelFinishStory : LevelStoryBase
    {
    }
}

/// <summary>
/// used to fake an emote for debug purposes
/// </summary>
public class EmoteFake : EmoteBase
{
    /// <summary>
    /// The id is stored as given, with no prefix added.
    /// </summary>
    public EmoteFake(string id)
    {
        m_id = id;
    }

    public override string IdPrefix
    {
        get { return "TEST_"; }
    }

    public override PlaySoundData[] PlaySoundData
    {
        // A fake emote has no sounds.
        get { return null; }
    }
}

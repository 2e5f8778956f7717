using System;

/// <summary>
/// Music change that a sound or music item is set up with in the inspector.
/// </summary>
[Serializable]
public class TransitionMusicData
{
}

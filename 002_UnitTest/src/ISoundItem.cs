using UnityEngine;

/// <summary>
/// A playable sound or music entry for SoundManager.
/// </summary>
public interface ISoundItem
{
	AudioClip AudioClip { get; }
	AudioClip AudioClipToPlay { get; }
	float DelayBetweenPlays { get; }
	float LastPlayTime { get; set; }
	bool PauseWithWorld { get; }
	float Volume { get; }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays sound effects and music and keeps the mute settings (saved with SaveSystem). This build
/// has no audio output: playing picks the clip, stamps the item's play time and keeps the current
/// music and the looping sounds.
/// </summary>
public class SoundManager : MonoBehaviourSingleton<SoundManager>
{
	private const string SAVE_KEY_MUTE_MUSIC = "SoundManager::MuteMusic";
	private const string SAVE_KEY_MUTE_SFX = "SoundManager::MuteSFX";

	private Dictionary<SoundType, SoundItemBase> m_sound_items = new Dictionary<SoundType, SoundItemBase>();
	private List<PlaySoundData> m_looping_sounds = new List<PlaySoundData>();
	private PlayMusicData m_music = null;
	private AudioClip m_music_clip = null;
	private AudioClip m_sound_clip = null;
	private bool m_is_music_ducked = false;

	public bool MuteMusic
	{
		get { return SaveSystem.get_bool(SAVE_KEY_MUTE_MUSIC, false); }
		set
		{
			SaveSystem.set_bool(SAVE_KEY_MUTE_MUSIC, value);
			// Off stops the current music's clip; on takes it up again.
			m_music_clip = (value || m_music == null) ? null : m_music.AudioClipToPlay;
		}
	}

	public bool MuteSFX
	{
		get { return SaveSystem.get_bool(SAVE_KEY_MUTE_SFX, false); }
		set { SaveSystem.set_bool(SAVE_KEY_MUTE_SFX, value); }
	}

	/// <summary>
	/// Registers the sound items below this object by their sound type.
	/// </summary>
	public void setup()
	{
		m_sound_items.Clear();
		SoundItemBase[] items = GetComponentsInChildren<SoundItemBase>(true);
		for (int i = 0; i < items.Length; ++i)
		{
			m_sound_items[items[i].SoundType] = items[i];
		}
	}

	/// <summary>
	/// Without audio output the delay changes nothing.
	/// </summary>
	public void play_sound(SoundType sound_type, float delay = 0f)
	{
		SoundItemBase item;
		if (m_sound_items.TryGetValue(sound_type, out item) && Time.time - item.LastPlayTime > item.DelayBetweenPlays)
		{
			play(item);
		}
	}

	public void play_sound(PlaySoundData sound)
	{
		if (sound == null || !sound.CanPlay)
		{
			return;
		}

		play(sound);
		if (sound.IsLooping)
		{
			m_looping_sounds.add_unique(sound);
		}
	}

	public void play_sound(PlaySoundData[] sounds)
	{
		if (sounds == null)
		{
			return;
		}

		for (int i = 0; i < sounds.Length; ++i)
		{
			play_sound(sounds[i]);
		}
	}

	public void stop_sound(PlaySoundData sound)
	{
		m_looping_sounds.Remove(sound);
	}

	/// <summary>
	/// Replaces the current music.
	/// </summary>
	public void play_music(PlayMusicData music)
	{
		if (music == null || !music.CanPlay)
		{
			return;
		}

		music.LastPlayTime = Time.time;
		m_music = music;
		if (!MuteMusic)
		{
			m_music_clip = music.AudioClipToPlay;
		}
	}

	/// <summary>
	/// Lowers the music under a voice-over until lift_music.
	/// </summary>
	public void duck_music()
	{
		m_is_music_ducked = true;
	}

	public void lift_music()
	{
		m_is_music_ducked = false;
	}

	private void play(ISoundItem item)
	{
		item.LastPlayTime = Time.time;
		if (!MuteSFX)
		{
			m_sound_clip = item.AudioClipToPlay;
		}
	}
}

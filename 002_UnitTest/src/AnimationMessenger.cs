/*
 * Lets animation events trigger registered delegates by method name, running only the first match,
 * and play configured sounds by array index, ignoring indices outside the array.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class AnimationMessenger : MonoBehaviour
{
	[SerializeField] PlaySoundData[] m_play_sounds = null;

	public List<EventDelegate> m_messages = new List<EventDelegate>(); 

	public void send_message(string message)
	{
        foreach (EventDelegate message_action in m_messages)
        {
            // Names are compared with ordinal, case-sensitive equality, and a message that matches
            // no delegate does nothing.
            if (string.Equals(message_action.methodName, message))
            {
                EventDelegate.Execute(message_action);
                return;
            }
        }
	}

	public void play_sound(int index)
	{
		if (!m_play_sounds.is_index_valid(index))
		{
			return;
		}

		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sounds[index]);
	}
}

/*
 * Serializable image emote holding a resource ID and its own sound list. Its "i_" prefix is what
 * EmoteManager.get_emote uses to search the image list.
 */
using System;
using UnityEngine;

[Serializable]
public class EmoteImage : EmoteBase
{
    public const string ID_PREFIX = "i_";

    [SerializeField]
    private ResourceID m_resource_id;

    [SerializeField]
    private PlaySoundData[] m_play_sound_data;

    public override string IdPrefix { get { return ID_PREFIX; } }

    public override PlaySoundData[] PlaySoundData { get { return m_play_sound_data; } }

    public ResourceID ResourceID { get { return m_resource_id; } }
}

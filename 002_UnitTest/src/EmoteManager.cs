/*
 * Singleton holding inspector lists of image and text emotes, plus one sound set shared by every
 * text emote. get_emote picks a list by ID prefix.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;

public class EmoteManager : MonoBehaviourSingleton<EmoteManager>
{
    [SerializeField]
    private List<EmoteImage> m_emotes_image;
    public List<EmoteImage> EmotesImage { get { return m_emotes_image; } }

    [SerializeField]
    private List<EmoteText> m_emotes_text;
    public List<EmoteText> EmotesText { get { return m_emotes_text; } }

    [SerializeField]
    private PlaySoundData[] m_text_sound_data;
    public PlaySoundData[] TextSoundData { get { return m_text_sound_data; } }

    public EmoteBase get_emote(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        // These literals match EmoteImage.ID_PREFIX and EmoteText.ID_PREFIX. For example, "t_hi"
        // searches only the text list. Any other prefix, or an ID missing from its list, returns
        // null.
        if (id.StartsWith("i_"))
        {
            return m_emotes_image.Find(x => x.ID == id);
        }
        else if (id.StartsWith("t_"))
        {
            return m_emotes_text.Find(x => x.ID == id);
        }

        return null;
    }

    [Conditional("UNITY_EDITOR")]
    public void editor_validate()
    {
        for (int i = 0; i < m_emotes_image.Count; i++)
        {
        }

        for (int i = 0; i < m_emotes_text.Count; i++)
        {
        }
    }

    private void Awake()
    {
        MonoBehaviourSingleton<EmoteManager>.Instance = this;
    }
}

/*
 * Text emote whose Text goes through Localization.Get on every read. It has no sounds of its own
 * and returns EmoteManager's shared text sounds, so that singleton must exist.
 */
using System;
using UnityEngine;

[Serializable]
public class EmoteText : EmoteBase
{
    public const string ID_PREFIX = "t_";

    [SerializeField]
    private string m_localization_key;

    public string Text { get { return Localization.Get(m_localization_key); } }

    #region Base
    public override string IdPrefix { get { return ID_PREFIX; } }

    public override PlaySoundData[] PlaySoundData { get { return MonoBehaviourSingleton<EmoteManager>.Instance.TextSoundData; } }
    #endregion
}

/*
 * Base for emotes that carry an ID and sounds. editor_validate, compiled in only for editor
 * builds, prepends the subclass prefix to an ID that lacks it. For example, "smile" becomes
 * "i_smile".
 */
using UnityEngine;
using System.Diagnostics;

public abstract class EmoteBase
{
    [SerializeField]
    protected string m_id;

    public string ID { get { return m_id; } }

    #region Base
    public abstract string IdPrefix { get; }

    public abstract PlaySoundData[] PlaySoundData { get; }
    #endregion

    [Conditional("UNITY_EDITOR")]
    public void editor_validate()
    {
        if (!m_id.StartsWith(IdPrefix))
        {
            m_id = IdPrefix + m_id;
        }
    }
}

/*
 * Serializable clan type set in the inspector: an ID matched against the server's type string,
 * plus a display name.
 */
using System;
using UnityEngine;

[Serializable]
public class ClanType
{
    [SerializeField]
    private string m_id;

    [SerializeField]
    private string m_name;

    public string ID { get { return m_id; } }

    public string DisplayName { get { return m_name; } }
}

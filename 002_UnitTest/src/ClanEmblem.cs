/*
 * Serializable emblem entry whose ID is matched against a clan's icon string; the ID also serves
 * as its display and object name.
 */
using System;
using UnityEngine;

[Serializable]
public class ClanEmblem : ISortable
{
    [SerializeField]
    string m_id;

    public int SortWeight { get; private set; }

    public string ID { get { return m_id; } }

    // ISortable
    public string DisplayName { get { return m_id; } }

    public string ObjectName { get { return m_id; } }
}

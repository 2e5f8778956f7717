/*
 * Grid coordinate made of a column and a row. It can be built from another vector, from a
 * dictionary with "x" and "y" keys, or from a flat index, and it converts back to such a
 * dictionary. Indices map as col * 5 + row, so each column holds five rows, and create accepts
 * only indices 0 to 34. Equals, GetHashCode and == all compare by value.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class IntVector2
{
    [SerializeField]    int           m_col;

    [SerializeField]    int           m_row;

    //--------------------------------------------------------------------------

    public                          IntVector2(int x, int y)                        { m_col = x; m_row = y; }

    /// <summary>
    /// Inverse of Index: for example, index 13 gives column 2, row 3, and Index maps them back to
    /// 13.
    /// </summary>
    public                          IntVector2(int index)                           { m_col = index / 5; m_row = index % 5; }

    public                          IntVector2(IntVector2 other)                    { m_col = other.Col; m_row = other.Row; }

                                    IntVector2(IDictionary data)                    {
                                                                                        // A missing key gives -1, which makes IsValid false.
                                                                                        m_col = data.Contains("x") ? Convert.ToInt32(data["x"]) : -1;
                                                                                        m_row = data.Contains("y") ? Convert.ToInt32(data["y"]) : -1;
                                                                                    }
    //--------------------------------------------------------------------------

    public int    Col                               { get { return m_col; } set { m_col = value; } }

    public int    Row                               { get { return m_row; } set { m_row = value; } }

    public int    Index                             { get { return m_col * 5 + m_row; } }

    public bool   IsValid                           { get { return 0 <= Col && 0 <= Row; } }    

    //--------------------------------------------------------------------------

    public static IntVector2 create(object data)
    {
        // Returns null for null input, unsupported types or out-of-range indices; an IntVector2
        // argument is copied, not shared.
        if (null == data)
        {
            return null;
        }

        if (data is IntVector2)
        {
            return new IntVector2(data as IntVector2);
        }

        if (data is IDictionary)
        {
            return new IntVector2(data as IDictionary);
        }

        if (data is IConvertible)
        {
            var index = Convert.ToInt32(data as IConvertible);

            // For example, 34 gives column 6, row 4, while 35 or -1 gives null.
            return false == (0 > index || 35 <= index) ? new IntVector2(index) : null;
        }

        return null;
    }

    /// <summary>
    /// Returns null when data is null or is not an IList. Entries that create rejects are dropped,
    /// so the result can be shorter than the input.
    /// </summary>
    public static List<IntVector2> create_list(object data)
    {
        if (null == data)
        {
            return null;
        }
        
        var list = new List<IntVector2>();
        var data_list = data as IList;

        if (null == data_list)
        {
            return null;
        }

        for (int i = 0; i < data_list.Count; ++i)
        {
            var int_v2 = create(data_list[i]);

            if (int_v2 == null)
            {
                continue;
            }

            list.Add(int_v2);
        }

        return list;
    }

    public override bool Equals(object obj)
    {
        var compare_to = obj as IntVector2;

        if (null == compare_to)
        {
            return false;
        }
        
        // Passes the comparison to operator ==, which compares Col and Row.
        return this == compare_to;
    }

    public static int distance(IntVector2 a, IntVector2 b)
    {
        if (null == a || null == b)
        {
            // -1 marks a missing argument, since real distances are never negative.
            return -1;
        }

        // Manhattan distance: for example, (1,2) to (4,0) is 3 + 2 = 5.
        return Mathf.Abs(b.Col - a.Col) + Mathf.Abs(b.Row - a.Row);
    }

    public override int GetHashCode()
    {
        // Hashing the formatted string gives equal hashes for equal Col and Row, which matches
        // Equals.
        return ToString().GetHashCode();
    }

    public Dictionary<string, int>  to_dict()
    {
        var dictionary = new Dictionary<string, int>();

        dictionary.Add("x", m_col);
        dictionary.Add("y", m_row);

        return dictionary;
    }

    public override string ToString()
    {
        return string.Format ("Col: {0}, Row: {1}", m_col, m_row);
    }

    public static bool operator == (IntVector2 a, IntVector2 b)
    {
        // Checking ReferenceEquals first makes two nulls equal; the object casts then test for
        // null without calling this operator again.
        if (object.ReferenceEquals(a, b))
        {
            return true;
        }
        
        if (((object)a == null) || ((object)b == null))
        {
            return false;
        }

        return a.Col == b.Col && a.Row == b.Row;
    }
    
    public static bool operator != (IntVector2 a, IntVector2 b)
    {
        return !(a == b);
    }
}

/*
 * Builds a table from int index to float when the component wakes, using two inspector lists.
 * Manual entries set values directly. Multiplier ranges fill each index in a range by multiplying
 * the value of the index before it. get_value reads the table and returns 0 for any index that was
 * not filled.
 */
using UnityEngine;
using System.Collections.Generic;

public class IndexBasedFloat : MonoBehaviour
{
    [SerializeField]    List<DefinitionManual>          m_manual_definitions;

    [SerializeField]    List<DefinitionMultiplier>      m_multiplier_definitions;

                        Dictionary<int, float>          m_table;

    //--------------------------------------------------------------------------

    public float get_value(int index)
    {
        float result = 0.0f;

        // A missing index leaves result at 0, as set by TryGetValue.
        if (false == m_table.TryGetValue(index, out result))
        {
        }

        return result;
    }

    public void setup()
    {
        // sort multiplier definitions
        m_multiplier_definitions.Sort
        (
            delegate(DefinitionMultiplier x, DefinitionMultiplier y)
            {
                // Ranges are processed in ascending Start, so a range can build on values a lower
                // range has already filled.
                return x.Start.CompareTo(y.Start);
            }
        );

        // create the table
        m_table = new Dictionary<int, float>();

        // fill the table with manual definitions
        foreach (var definition in m_manual_definitions)
        {
            // When indices are duplicated, the first manual entry wins.
            if (true == m_table.ContainsKey(definition.Index))
            {
                continue;
            }

            m_table[definition.Index] = definition.Value;
        }

        // fill the table with multipliers
        foreach (var definition in m_multiplier_definitions)
        {
            for (int i = definition.Start; i <= definition.End; ++i)
            {
                // Manual values take precedence, and an index already filled by an earlier range
                // keeps its value.
                if (true == m_table.ContainsKey(i))
                {
                    continue;
                }

                float base_value = 0.0f;

                // With no value at i - 1 the index stays empty, and so does the rest of the range,
                // since each index depends on the one before. For example, manual index 0 = 10
                // with a range 1..3 at multiplier 2 gives 20, 40 and 80.
                if (false == m_table.TryGetValue(i - 1, out base_value))
                {

                    continue;
                }

                m_table[i] = base_value * definition.Multiplier;
            }
        }
    }

    //--------------------------------------------------------------------------
    // MonoBehaviourSingleton

    void Awake()
    {
        // get_value needs setup to have run, because m_table is created there.
        setup();
    }

    //--------------------------------------------------------------------------
    // manual definition

    [System.Serializable]
    private class DefinitionManual
    {
        [SerializeField]    int         m_index;

        [SerializeField]    float       m_value;

        //----------------------------------------------------------------------

        public int Index    { get { return m_index; } }

        public float Value  { get { return m_value; } }
    }

    //--------------------------------------------------------------------------
    // multiplier definition

    [System.Serializable]
    private class DefinitionMultiplier
    {
        [SerializeField]    int     m_start;

        [SerializeField]    int     m_end;

        [SerializeField]    float   m_multiplier;

        //----------------------------------------------------------------------

        public int Start        { get { return m_start; } }

        public int End          { get { return m_end; } }

        public float Multiplier { get { return m_multiplier; } }
    }
}

/// <summary>
/// Dictionary that queries, and stores, a fallback dictionary if value is not found locally.
/// NOTE: Assumes that fallback dictionary will never be updated!
/// NOTE: "Enumerated" type could also also be used as data.
/// </summary>
using System.Collections.Generic;

/// <summary>
/// Writes go only to the local dictionary. Reads fall back to m_fallback, but fallback values are
/// not copied into this dictionary.
/// </summary>
public class FallbackDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDictionary<TKey, TValue>
{
    /// <summary>
    /// Required for lookups of any local miss; a null fallback throws on those lookups.
    /// </summary>
    IDictionary<TKey, TValue> m_fallback;

    // Constructor just needs to know the "fallback"...
    public FallbackDictionary(IDictionary<TKey, TValue> fallback)
    {
        m_fallback = fallback;
    }

    // Constructor with initial capacity tries to use initial capacity in all cases...
    // See Dictionary constructor docs for further explanation.
    public FallbackDictionary(IDictionary<TKey, TValue> fallback, int capacity) : base(capacity)
    {
        m_fallback = fallback;
    }

    // Re-implemented so that access through the interface also uses the fallback.
    TValue IDictionary<TKey, TValue>.this[TKey key]
    {
        get => this[key];
        set => this[key] = value;
    }

    bool IDictionary<TKey, TValue>.TryGetValue(TKey key, out TValue value) => TryGetValue(key, out value);

    public new TValue this[TKey key]
    {
        // A key missing from both dictionaries throws KeyNotFoundException from the fallback.
        get { return ContainsKey(key) ? base[key] : m_fallback[key]; } // Retrieves local value, or fallback value if not found
        set { base[key] = value;    }
    }

    public new bool TryGetValue(TKey key, out TValue value)
    {
        // If both lookups miss, value ends up as the default set by the fallback's TryGetValue.
        return base.TryGetValue(key, out value) || m_fallback.TryGetValue(key, out value);
    }
        
}

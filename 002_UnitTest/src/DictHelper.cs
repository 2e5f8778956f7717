/*
 * Extension helpers that read typed values out of untyped dictionaries. Each try_get method first
 * sets its out value to the type's default. It returns false, leaving that default, when the key
 * is missing or conversion fails, so callers can test the result without catching exceptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class DictHelper
{
	public static bool contains_all_keys(this System.Collections.IDictionary dict, params string[] keys) {
		
		if(null == dict) {
			return false;
		}

		// An empty or null key list counts as success, while a null dictionary always fails.
		if(null == keys || keys.Length == 0) {
			return true;
		}

		for(int i = 0; i < keys.Length; ++i) {
			if(!dict.Contains(keys[i])) {
				return false;
			}
		}

		return true;
	}

	public static bool try_get_bool(this System.Collections.IDictionary dict, string key, out bool value, bool show_errors = false) {
		
		value = false;
		
		if(!dict.Contains(key)) {
			return false;
		}
		
		try {
			// Convert.ToBoolean accepts bools, numbers (non-zero is true) and the strings True or
			// False in any case; other strings throw, which yields false.
			value = Convert.ToBoolean(dict[key]);
		}
		
		catch(Exception)
		{
			return false;
		}

		return true;
	}

	public static bool try_get_enum<T>(this System.Collections.IDictionary dict, string key, out T value, bool show_errors = false) where T : struct, IConvertible {

		value = default(T);

		Type type = typeof(T);
		if(!type.IsEnum) {
			return false;
		}
		
		int _value;
		if(!dict.try_get_int(key, out _value, show_errors)) {
			return false;
		}

		// Example: a stored "2" converts to 2 and succeeds only if the enum defines a member with
		// value 2; an undefined number returns false with the default.
		if(Enum.IsDefined(type, _value)) {
			value = (T)(object)_value;
			return true;
		}

		return false;
	}
	
	public static bool try_get_enum<T>(this System.Collections.IDictionary dict, string key, Dictionary<string, T> lookup, out T value, bool show_errors = false) where T : struct, IConvertible {

		value = default(T);

		Type type = typeof(T);
		if(!type.IsEnum) {
			return false;
		}

		if(null == lookup) {
			return false;
		}

		string value_string;
		if(!dict.try_get_object<string>(key, out value_string, show_errors)) {
			return false;
		}

		// The stored string must match a lookup key exactly; a non-string value already fails in
		// try_get_object.
		if(!lookup.TryGetValue(value_string, out value)) {
			return false;
		}

		return true;
	}

	public static bool try_get_int(this System.Collections.IDictionary dict, string key, out int value, bool show_errors = false) {

		value = 0;

		if(!dict.Contains(key)) {
			return false;
		}

		try {
			value = Convert.ToInt32(dict[key]);
		}

		catch(Exception)
		{
			return false;
		}

		return true;
	}

	public static bool try_get_double(this System.Collections.IDictionary dict, string key, out double value, bool show_errors = false) {

		value = 0;

		if(!dict.Contains(key)) {
			return false;
		}

		try {
			value = Convert.ToDouble(dict[key]);
		}

		catch(Exception)
		{
			return false;
		}

		return true;
	}

	public static bool try_get_float(this System.Collections.IDictionary dict, string key, out float value, bool show_errors = false) {

		value = 0.0f;

		if(!dict.Contains(key)) {
			return false;
		}

		try {
			value = Convert.ToSingle(dict[key]);
		}

		catch(Exception)
		{
			return false;
		}

		return true;
	}

	public static bool try_get_object<T>(this System.Collections.IDictionary dict, string key, out T value, bool show_errors = false) where T : class {

		value = null;

		if(!dict.Contains(key)) {
			return false;
		}

		// The as cast gives null both for a stored null and for a value of another type, so both
		// report false.
		value = dict[key] as T;
		
		if(null == value) {
			return false;
		}

		return true;
	}

	public static Dictionary<T2,T1> transpose<T1,T2>(this Dictionary<T1,T2> dict) {
		Dictionary<T2,T1> transposedDictionary = new Dictionary<T2,T1>(dict.Count);
		foreach(KeyValuePair<T1,T2> kvp in dict) {
			// Add throws if two keys share a value, because the values become keys.
			transposedDictionary.Add(kvp.Value, kvp.Key);
		}

		return transposedDictionary;
	}
}

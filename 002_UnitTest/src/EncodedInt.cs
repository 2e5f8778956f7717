using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// This class encodes an cached Int variable to protect it from memory injection attacks.
/// </summary>
public class EncodedInt {

	const string SAVE_KEY_VALUE			= "EncodedIntValue::";
	const string SAVE_KEY_LOOKUP		= "EncodedIntLookup::";
	const string SAVE_KEY_SLOT_COUNT 	= "EncodedIntSlotCount::";

	/// <summary>
	/// State is kept in static maps keyed by the instance, so entries stay alive as long as the
	/// process does.
	/// </summary>
	static Dictionary<EncodedInt, int>		s_slot_counts		= new Dictionary<EncodedInt, int>();
	static Dictionary<EncodedInt, string[]> s_encoded_values	= new Dictionary<EncodedInt, string[]>();
	string m_lookup_key = string.Empty;

	const int ENCODED_STRING_LENGTH			= 32;
	const int MIN_SLOTS						= 8;
	const int MAX_SLOTS						= 16;
	const int MAX_INDEX						= 16;

	/// <summary>
	/// Each read moves the value to a new slot and index, so reading changes the lookup key and the
	/// slot contents.
	/// </summary>
	public int Value {
		get {
			if(string.IsNullOrEmpty(m_lookup_key)) {
				return 0;
			}

			// Convert from base64 and grab the first four bytes for the slot and last byte for the index
			byte[] byte_array = Convert.FromBase64String(m_lookup_key);
			int slot = BitConverter.ToInt32(byte_array, 0);
			// The lookup key holds five bytes: four for the slot and one for the byte offset.
			int index = byte_array[4];

			// Grab the real value
			byte[] real_value_byte_array = new byte[4];
			byte[] byte_array_to_hide_value = Convert.FromBase64String(s_encoded_values[this][slot]);
			// The offset ranges from 0 to 15 and the value takes 4 bytes, so it always fits in the
			// 32-byte slot.
			Buffer.BlockCopy(byte_array_to_hide_value, index, real_value_byte_array, 0, 4);
			int real_value = BitConverter.ToInt32(real_value_byte_array, 0);

			// Generate the next hide slot and index
			int _slot, _index;

			// Encode the real value into a new slot/index
			generate_next_slot_and_index(out _slot, out _index);
			Buffer.BlockCopy(real_value_byte_array, 0, byte_array_to_hide_value, _index, 4);
			s_encoded_values[this][_slot] = Convert.ToBase64String(byte_array_to_hide_value);

			// Return it
			return real_value;
		}

		set {
			// Before load creates a lookup key, writes are dropped and reads return 0.
			if(string.IsNullOrEmpty(m_lookup_key)) {
				return;
			}

			// Generate the next hide slot and index
			int _slot, _index;
			generate_next_slot_and_index(out _slot, out _index);

			// Encode the value in a new slot/index
			byte[] encoded_value = BitConverter.GetBytes(value);
			byte[] byte_array_to_hide_value = Convert.FromBase64String(s_encoded_values[this][_slot]);
			Buffer.BlockCopy(encoded_value, 0, byte_array_to_hide_value, _index, 4);
			s_encoded_values[this][_slot] = Convert.ToBase64String(byte_array_to_hide_value);
		}
	}

	public virtual void load(string save_key_id, int default_value) {
		if(!SaveSystem.has_key(SAVE_KEY_LOOKUP + save_key_id, SaveKeyType.Other)) {
			// Random.Range with ints excludes the upper bound, so between 8 and 15 slots are
			// created.
			s_slot_counts[this] = UnityEngine.Random.Range(MIN_SLOTS, MAX_SLOTS);

			s_encoded_values[this] = new string[s_slot_counts[this]];
			int _slot, _index;
			generate_next_slot_and_index(out _slot, out _index);
			// The slots must be filled before the Value write, because the setter decodes the
			// existing slot string.
			populate_encoding_table();
			Value = default_value;
		} else {
			// Load the key
			m_lookup_key = SaveSystem.get_string(SAVE_KEY_LOOKUP + save_key_id, string.Empty);

			// Load the slot_count
			s_slot_counts[this] = SaveSystem.get_int(SAVE_KEY_SLOT_COUNT + save_key_id, 0);

			// Load the slots
			s_encoded_values[this] = new string[s_slot_counts[this]];
			// The slots are keyed by id followed by the index, so saves must store the same slot
			// count.
			for(int i = 0; i < s_slot_counts[this]; ++i) {
				s_encoded_values[this][i] = SaveSystem.get_string(SAVE_KEY_VALUE + save_key_id + i, string.Empty);
			}
		}
	}

	public virtual void save(string save_key_id) {
		// Save the key
		SaveSystem.set_string(SAVE_KEY_LOOKUP + save_key_id, m_lookup_key);

		// Save the slot_count
		SaveSystem.set_int(SAVE_KEY_SLOT_COUNT + save_key_id, s_slot_counts[this]);

		// Save the slots
		for(int i = 0; i < s_slot_counts[this]; ++i) {
			SaveSystem.set_string(SAVE_KEY_VALUE + save_key_id + i, s_encoded_values[this][i]);
		}
	}

	private void populate_encoding_table() {
		System.Random prng = new System.Random();
		
		byte[] array = new byte[ENCODED_STRING_LENGTH];

		// Populate the encoding slots with junk values
		for(int i = 0; i < s_slot_counts[this]; ++i) {
			prng.NextBytes(array);
			s_encoded_values[this][i] = Convert.ToBase64String(array);
		}
	}

	/// <summary>
	/// This overwrites m_lookup_key, so calling it alone changes where Value looks.
	/// </summary>
	private void generate_next_slot_and_index(out int slot, out int index) {

		// Generate the random slot and index values
		index = UnityEngine.Random.Range(0, MAX_INDEX);
		slot = UnityEngine.Random.Range(0, s_slot_counts[this]);

		// Record the slot and index in the lookup key
		List<byte> byte_list = new List<byte>();
		byte_list.AddRange(BitConverter.GetBytes(slot));
		byte_list.Add((byte)index);

		// Convert to base64
		m_lookup_key = Convert.ToBase64String(byte_list.ToArray());
	}
}

/*
 * Turns four string-keyed dictionaries (int, float, double and string values) into one byte
 * payload and back, and stores that payload in a .sav file behind a 12-byte header of three uints:
 * header size, format version and an encryption flag. Saving runs build_serialized_bytes, which
 * serializes the dictionaries in that fixed order and may hand the result to CryptoUtilities, and
 * then writes header plus payload. Loading reads the header into the shared s_file_header and
 * reads the payload after it. preprocess_data then uses that stored flag to decide on decryption
 * before parse_data walks the four sections with one running offset. Most failures are caught and
 * added to Errors rather than thrown, so callers check for null or false and then read Errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// All state is static, so the key, the encryption switch, Errors and the last loaded header are
/// shared by every caller in the process.
/// </summary>
public static class SaveStateExporter
{
	// The constant integer defining the version of the current save file protocol
	private const byte   SAVE_FILE_VERSION   = 1;
	/// <summary>
	/// Three 4-byte uint slots give 12 bytes. The same value also serves as the divisor in the
	/// entry-count bound of populate_dictionary and populate_string_dictionary.
	/// </summary>
	private const int    FILE_HEADER_SIZE    = sizeof(uint) * (int)FileHeaderIndices.NumIndices;
	/// <summary>
	/// Appended to every name, so callers pass names without an extension.
	/// </summary>
	private const string SAVE_FILE_EXTENSION = ".sav";

	// The file header information read from the last loaded save file.
	private static uint[] s_file_header;

	static SaveStateExporter()
	{
		// Created once here and never replaced, so messages pile up until clear_errors is called.
		Errors = new List<string>();
	}

	// Indicator of how the last save file write was compressed (or not)
	public static bool CompressionEnabled { get; set; }

	// A cache of the encountered errors during saving and loading game data
	public static List<string> Errors { get; private set; }

	/// <summary>
	/// Stays null until a non-empty value is assigned through EncryptionKey.
	/// </summary>
	private static string s_encryption_key;
	public static string EncryptionKey
	{
		get
		{
			return s_encryption_key;
		}
		set
		{
			// A null or empty key is refused and logged, and any earlier key stays in place.
			if (string.IsNullOrEmpty(value))
			{
				log_error("EncryptionKey is invalid!");
			}
			else
			{
				s_encryption_key = value;
			}
		}
	}

	// Indicator of if the last save file write was encrypted (or not).
	private static bool s_encryption_enabled;
	public static bool EncryptionEnabled
	{
		get
		{
			return s_encryption_enabled;
		}
		set
		{
			// Turning encryption on needs a key set first, so set EncryptionKey before this.
			// Turning it off is always accepted.
			if (value == true && string.IsNullOrEmpty(EncryptionKey))
			{
				log_error("EncryptionEnabled could not be set, EncryptionKey is invalid!");
			}
			else
			{
				s_encryption_enabled = value;
			}

		}
	}

	/// <summary>
	/// Returns the header-less payload: the sections back to back in int, float, double, string
	/// order, which is exactly the order parse_data reads them. A null dictionary adds no bytes at
	/// all, not even a count. Returns null only when concatenation or encryption throws.
	/// </summary>
	public static byte[] build_serialized_bytes(Dictionary<string, int> int_dictionary, Dictionary<string, float> float_dictionary, Dictionary<string, double> double_dictionary, Dictionary<string, string> string_dictionary)
	{
		byte[] serialized_int_dictionary    = serialize_dictionary(int_dictionary);
		byte[] serialized_float_dictionary  = serialize_dictionary(float_dictionary);
		byte[] serialized_double_dictionary = serialize_dictionary(double_dictionary);
		byte[] serialized_string_dictionary = serialize_string_dictionary(string_dictionary);

		// Each serializer sizes its array exactly, so the four copies below fill this buffer with
		// no gap or slack.
		int combined_length = serialized_int_dictionary.Length + serialized_float_dictionary.Length + serialized_double_dictionary.Length + serialized_string_dictionary.Length;

		try
		{
			byte[] raw_save_data = new byte[combined_length];
			uint target_offset = 0;
			concatenate_data(serialized_int_dictionary, raw_save_data, ref target_offset);
			concatenate_data(serialized_float_dictionary, raw_save_data, ref target_offset);
			concatenate_data(serialized_double_dictionary, raw_save_data, ref target_offset);
			concatenate_data(serialized_string_dictionary, raw_save_data, ref target_offset);

			if (EncryptionEnabled)
			{
				// EncryptionEnabled is read here and again in create_file_header, so changing it
				// between building the payload and writing the header makes the flag disagree with
				// the payload.
				CryptoUtilities.gc_rc4_byte_encrypt(raw_save_data, EncryptionKey);
			}
			
			return raw_save_data;
		}
		catch (Exception e)
		{
			log_error("SaveStateExporter: Failed to save game data: " + e);
		}
		return null;
	}

	public static void clear_errors()
	{
		Errors.Clear();
	}

	/// <summary>
	/// Returns the written payload (without header) on success. Returns null when the name is
	/// empty, serialization fails, or the main file could not be written.
	/// </summary>
	public static byte[] save_game_state_to_file(string save_file_name, Dictionary<string, int> int_dictionary, Dictionary<string, float> float_dictionary, Dictionary<string, double> double_dictionary, Dictionary<string, string> string_dictionary)
	{
		if (string.IsNullOrEmpty(save_file_name))
		{
			log_error("SaveStateExporter: Failed to save game data, Save file name was null or empty!");
			return null;
		}

		byte[] raw_save_data = build_serialized_bytes(int_dictionary, float_dictionary, double_dictionary, string_dictionary);
		if (raw_save_data == null)
		{
			return null;
		}

		// Use a FileStream to write raw bytes to the chosen path with minimal overhead:
		FileStream file_writer = null;
		// Set once the save file itself is written, so a failed debug copy does not fail the save.
		bool is_saved = false;
		try
		{
			// The file header must not be encrypted
			byte[] file_header = create_file_header();

			string save_file_path = get_save_file_path(save_file_name);
			create_data_directory_if_needed();

			// FileShare.Read lets other readers open the file while this stream holds it.
			file_writer = new FileStream(save_file_path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);

			file_writer.Write(file_header, 0, file_header.Length);
			file_writer.Write(raw_save_data, 0, raw_save_data.Length);

			file_writer.Close();
			// Set only after the main file is closed. From here on, any exception comes from the
			// debug copy.
			is_saved = true;

			// Write a debug version in case there is another way of reliably getting debug save data onto a device without root access
			if (Debug.isDebugBuild && Application.platform == RuntimePlatform.Android)
			{
				// A second copy with the same header and payload, made only in Android debug
				// builds. It bypasses get_save_file_directory, and delete_save_files does not
				// remove it.
				string debug_save_file_path = "/sdcard/" + save_file_name + SAVE_FILE_EXTENSION;
				file_writer = new FileStream(debug_save_file_path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);

				file_writer.Write(file_header, 0, file_header.Length);
				file_writer.Write(raw_save_data, 0, raw_save_data.Length);

				file_writer.Close();
			}
		}
		catch (System.Exception e)
		{
			log_error("SaveStateExporter: Failed to save game data: " + e);
			// A failed debug copy still leaves the main save valid, so its data is still returned.
			if (!is_saved)
			{
				raw_save_data = null;
			}
		}

		// Closing an already closed stream is harmless. This close matters when an exception
		// skipped the earlier one.
		if (file_writer != null)
		{
			try
			{
				file_writer.Close();
			}
			catch (Exception file_close_exception)
			{
				log_error("SaveStateExporter: Failed to close save game data: " + file_close_exception);
			}
		}
		else
		{
			// file_writer is null only when the failure came before the first stream opened, such
			// as during header building, path lookup or directory creation, so nothing was
			// written.
			return null;
		}

		return raw_save_data;
	}

	/// <summary>
	/// Returns the payload after the header, or null. A missing file yields null without a logged
	/// error, unlike the other failures.
	/// </summary>
	public static byte[] load_bytes_from_file(string save_file_name)
	{
		if (string.IsNullOrEmpty(save_file_name))
		{
			log_error("SaveStateExporter: Failed to load game data, Save file name was null or empty!");
			return null;
		}

		string save_file_path = get_save_file_path(save_file_name);

		if (File.Exists(save_file_path) == false)
		{
			return null;
		}

		return load_bytes_from_file_path(save_file_path);
	}

	/// <summary>
	/// Also stores the header in s_file_header, which preprocess_data reads afterwards. This call
	/// must come first for the file being parsed.
	/// </summary>
	public static byte[] load_bytes_from_file_path(string save_file_path)
	{
		s_file_header = read_file_header(save_file_path);
		// read_file_header gives null only when opening fails or the header read comes up short. A
		// wrong stored size or version is logged, but loading continues.
		if (s_file_header == null)
		{
			return null;
		}


		byte[] raw_save_data = null;
		FileStream file_reader = null;
		try
		{
			file_reader = new FileStream(save_file_path, FileMode.Open, FileAccess.Read, FileShare.Read);

			// Length is a long, and the cast assumes the file is smaller than int.MaxValue bytes.
			int file_bytes_count = (int)file_reader.Length;

			// A file holding only the header has no payload: 12 bytes or fewer yields null.
			if (file_bytes_count <= FILE_HEADER_SIZE)
			{
				file_reader.Close();
				return null;
			}

			file_reader.Seek(FILE_HEADER_SIZE, SeekOrigin.Begin);

			// The save data will have a little buffer on the end of it, so only save the bytes that we know should be in it.
			int save_game_data_size = file_bytes_count - FILE_HEADER_SIZE;
			// For a 40-byte file this is 28 bytes, everything after the 12-byte header.
			raw_save_data = new byte[save_game_data_size];

			// A single Read call. Anything short of the full count is treated as failure rather
			// than read again.
			int bytes_read = file_reader.Read(raw_save_data, 0, save_game_data_size);
			if (bytes_read != save_game_data_size)
			{
				log_error("SaveStateExporter: Failed to read game save data from file!");
				raw_save_data = null;
			}
		}
		catch (System.Exception e)
		{
			log_error("SaveStateExporter: Failed to load game data: " + e);
		}

		if (file_reader != null)
		{
			try
			{
				file_reader.Close();
			}
			catch (Exception file_close_exception)
			{
				log_error("SaveStateExporter: Failed to close save game data: " + file_close_exception);
			}
		}
		else
		{
			// file_reader stays null when opening failed, and that error was already logged by the
			// catch.
			return null;
		}

		return raw_save_data;
	}

	public static bool load_game_state_from_file(string save_file_name, ref Dictionary<string, int> int_dictionary, ref Dictionary<string, float> float_dictionary, ref Dictionary<string, double> double_dictionary, ref Dictionary<string, string> string_dictionary)
	{
		// A null here covers an empty name, a missing file and every read failure alike.
		byte[] raw_save_data = load_bytes_from_file(save_file_name);
		if (raw_save_data == null)
		{
			return false;
		}

		// Decryption depends on the flag of the header just loaded, not on the current
		// EncryptionEnabled.
		return preprocess_data(raw_save_data, ref int_dictionary, ref float_dictionary, ref double_dictionary, ref string_dictionary);
	}

	public static bool load_game_state_from_file_path(string save_file_path, ref Dictionary<string, int> int_dictionary, ref Dictionary<string, float> float_dictionary, ref Dictionary<string, double> double_dictionary, ref Dictionary<string, string> string_dictionary)
	{
		byte[] raw_save_data = load_bytes_from_file_path(save_file_path);
		if (raw_save_data == null)
		{
			return false;
		}

		return preprocess_data(raw_save_data, ref int_dictionary, ref float_dictionary, ref double_dictionary, ref string_dictionary);
	}

	/// <summary>
	/// For payloads without a file header, such as the array from build_serialized_bytes. The
	/// current EncryptionEnabled decides decryption, so it must match the setting used when the
	/// bytes were built. s_file_header is neither read nor set.
	/// </summary>
	public static bool load_game_state_from_data(byte[] data, ref Dictionary<string, int> int_dictionary, ref Dictionary<string, float> float_dictionary, ref Dictionary<string, double> double_dictionary, ref Dictionary<string, string> string_dictionary)
	{
		if (EncryptionEnabled && !decrypt_data_in_place(data))
		{
			return false;
		}
		return parse_data(data, ref int_dictionary, ref float_dictionary, ref double_dictionary, ref string_dictionary);
	}

	/// <summary>
	/// Removes only the file at get_save_file_path. A file that does not exist is not an error.
	/// </summary>
	public static void delete_save_files(string save_file_name)
	{
		if (string.IsNullOrEmpty(save_file_name))
		{
			log_error("SaveStateExporter: Failed to delete game data, Save file name was null or empty!");
			return;
		}

		string save_file_path = get_save_file_path(save_file_name);

		if (File.Exists(save_file_path))
		{
			File.Delete(save_file_path);
		}
	}

	public static string get_save_file_directory()
	{
		string internal_storage_path = DeviceUtilities.internal_storage_path;
		// Uses DeviceUtilities.internal_storage_path, falling back to Unity's persistentDataPath
		// when that is null or empty.
		return !string.IsNullOrEmpty(internal_storage_path) ? internal_storage_path : Application.persistentDataPath;
	}

	public static string get_save_file_path(string save_file_name)
	{
		// Example: name "slot1" becomes "<directory>/slot1.sav".
		return get_save_file_directory() + "/" + save_file_name + SAVE_FILE_EXTENSION;
	}

	/// <summary>
	/// Logs and returns false when no key is set. Otherwise returns what
	/// CryptoUtilities.gc_rc4_byte_decrypt reports for the same array.
	/// </summary>
	private static bool decrypt_data_in_place(byte[] data)
	{
		if (string.IsNullOrEmpty(EncryptionKey))
		{
			log_error("SaveStateExporter: Failed to load game save file. File is encrypted, but the encryption key is not set yet!");
			return false;
		}

		if (CryptoUtilities.gc_rc4_byte_decrypt(data, EncryptionKey))
		{
			return true;
		}

		return false;
	}

	private static bool preprocess_data(byte[] data, ref Dictionary<string, int> int_dictionary, ref Dictionary<string, float> float_dictionary, ref Dictionary<string, double> double_dictionary, ref Dictionary<string, string> string_dictionary)
	{
		// Reads the flag from the most recent load_bytes_from_file_path. Callers in this class
		// only get here after that load returned non-null, which guarantees the header was stored.
		// Any nonzero flag counts as encrypted.
		if (Convert.ToBoolean(s_file_header[(int)FileHeaderIndices.FileEncryptionIndex]))
		{
			if (!decrypt_data_in_place(data))
			{
				return false;
			}
		}
		return parse_data(data, ref int_dictionary, ref float_dictionary, ref double_dictionary, ref string_dictionary);
	}

	/// <summary>
	/// Reads the four sections with one shared offset, in write order. Each populate call either
	/// replaces its ref dictionary or sets it to null on a bad count, which stops parsing.
	/// Dictionaries replaced before a failing section stay replaced. Lengths past the array end
	/// make BitConverter or Buffer.BlockCopy throw, and that is caught and reported as false.
	/// </summary>
	private static bool parse_data(byte[] data, ref Dictionary<string, int> int_dictionary, ref Dictionary<string, float> float_dictionary, ref Dictionary<string, double> double_dictionary, ref Dictionary<string, string> string_dictionary)
	{
		try
		{
			// Starts at 0 because the payload passed in no longer contains the header.
			int raw_save_data_byte_index = 0;
			populate_dictionary(data, ref int_dictionary, ref raw_save_data_byte_index);
			if (int_dictionary == null)
			{
				return false;
			}

			populate_dictionary(data, ref float_dictionary, ref raw_save_data_byte_index);
			if (float_dictionary == null)
			{
				return false;
			}

			populate_dictionary(data, ref double_dictionary, ref raw_save_data_byte_index);
			if (double_dictionary == null)
			{
				return false;
			}

			populate_string_dictionary(data, ref string_dictionary, ref raw_save_data_byte_index);
			if (string_dictionary == null)
			{
				return false;
			}
		}
		catch (System.Exception e)
		{
			log_error("SaveStateExporter: Failed to parse data: " + e);
			return false;
		}

		return true;
	}

	private static uint[] read_file_header(string save_file_path)
	{
		FileStream file_reader = null;
		uint[] file_header = null;

		try
		{
			// Opened separately from the payload read so the header can be checked before the body
			// is touched.
			file_reader = new FileStream(save_file_path, FileMode.Open, FileAccess.Read, FileShare.Read);

			byte[] file_header_data = new byte[FILE_HEADER_SIZE];

			int bytes_read = file_reader.Read(file_header_data, 0, FILE_HEADER_SIZE);
			if (bytes_read != FILE_HEADER_SIZE)
			{
				log_error("SaveStateExporter: Failed to read file header from save data!");
			}
			else
			{
				file_header = new uint[(int)FileHeaderIndices.NumIndices];
				// The uints are filled in machine byte order, matching how create_file_header
				// wrote them.
				Buffer.BlockCopy(file_header_data, 0, file_header, 0, FILE_HEADER_SIZE);

				uint file_header_size = file_header[(int)FileHeaderIndices.HeaderSizeIndex];
				// A stored size other than 12 is logged as corruption, but the header array is
				// still returned.
				if (file_header_size != FILE_HEADER_SIZE)
				{
					log_error("SaveStateExporter: Save file corruption, Inconsistent file header sizes! " + file_header_size + " vs " + FILE_HEADER_SIZE);
				}
				else
				{
					uint save_file_version = file_header[(int)FileHeaderIndices.SaveFileVersion];
					// A version mismatch is only logged. Nothing here converts older files.
					if (save_file_version != SAVE_FILE_VERSION)
					{
						log_error("SaveStateExporter: Read save file version as: " + save_file_version + ", current save file version is: " + SAVE_FILE_VERSION + " - file should already have been patched!");
					}
				}
			}
		}
		catch (System.Exception e)
		{
			log_error("SaveStateExporter: Failed to read file header: " + e);
		}

		if (file_reader != null)
		{
			try
			{
				file_reader.Close();
			}
			catch (Exception file_close_exception)
			{
				log_error("SaveStateExporter: Failed to close save game data: " + file_close_exception);
			}
		}
		else
		{
			// Returns null when opening failed. A short read also returns null, because
			// file_header was never assigned.
			return null;
		}

		return file_header;
	}

	private static byte[] create_file_header()
	{
		uint[] file_header = new uint[(int)FileHeaderIndices.NumIndices];
		file_header[(int)FileHeaderIndices.HeaderSizeIndex]      = FILE_HEADER_SIZE;
		file_header[(int)FileHeaderIndices.SaveFileVersion]      = SAVE_FILE_VERSION;
		// Example: an encrypted save gets the slot values 12, 1 and 1.
		file_header[(int)FileHeaderIndices.FileEncryptionIndex]  = EncryptionEnabled ? 1u : 0u;

		byte[] file_header_data = new byte[FILE_HEADER_SIZE];
		// Copies the three uints into 12 bytes in machine byte order.
		Buffer.BlockCopy(file_header, 0, file_header_data, 0, FILE_HEADER_SIZE);

		return file_header_data;
	}

	private static void create_data_directory_if_needed()
	{
		string save_file_directory = get_save_file_directory();

		if (!Directory.Exists(save_file_directory))
		{
			Directory.CreateDirectory(save_file_directory);
		}
	}

	private static void log_error(string error)
	{
		// Only records the message. Nothing is printed or thrown.
		Errors.Add(error);
	}

	/// <summary>
	/// Section layout: an int count, then count fixed-size values, then for each key an int length
	/// and its ASCII bytes. Values and keys pair by position, both taken from one enumeration.
	/// Example: int dictionary {"hp": 5} gives 4 + 4 + (4 + 2) = 14 bytes: 1, 5, 2, 'h', 'p'.
	/// </summary>
	private static byte[] serialize_dictionary<T>(Dictionary<string, T> dictionary)
	{
		if (dictionary == null)
		{
			log_error("SaveStateExporter: Dictionary was null.");
			// A null dictionary yields zero bytes, not a section with count 0.
			return new byte[0];
		}

		byte[] raw_save_data = null;
		int num_keys = dictionary.Count;
		List<string> keys = new List<string>(num_keys);
		List<T> values = new List<T>(num_keys);

		// Serialize the keys and values into different data sets, keep running sums of how large each data set will be
		int total_key_length = num_keys * sizeof(int);
		foreach (KeyValuePair<string, T> kvp in dictionary)
		{
			values.Add(kvp.Value);
			keys.Add(kvp.Key);

			// How many bytes will the string will take up in the file (assume each character is 1 byte, because currently it is an ASCII string being used)
			total_key_length += kvp.Key.Length;
		}

		// We know how large the value data set will be
		int value_size = get_size_of_type<T>();
		// An unsupported T gives value_size 0, so values are dropped and only keys are written.
		// get_size_of_type logs the type.
		int total_data_size = sizeof(int) + (num_keys * value_size) + total_key_length;

		raw_save_data = new byte[total_data_size];

		// Write the number of keys to the first position in the byte array:
		byte[] num_keys_in_file = BitConverter.GetBytes(num_keys);
		Buffer.BlockCopy(num_keys_in_file, 0, raw_save_data, 0, sizeof(int));

		// Write the values to the byte array:
		int buffer_offset = sizeof(int);
		for (int key_index = 0; key_index < values.Count; key_index++)
		{
			// Buffer.BlockCopy only copies primitive arrays, hence this one-element T[] wrapper
			// around each value.
			T[] key_value_pair = new T[1];
			key_value_pair[0] = values[key_index];

			Buffer.BlockCopy(key_value_pair, 0, raw_save_data, buffer_offset, value_size);
			buffer_offset += value_size;
		}

		// Write the keys to the byte array:
		for (int key_index = 0; key_index < num_keys; key_index++)
		{
			int num_key_chars = keys[key_index].Length;
			byte[] key_length = BitConverter.GetBytes(num_key_chars);
			Buffer.BlockCopy(key_length, 0, raw_save_data, buffer_offset, sizeof(int));
			buffer_offset += sizeof(int);

			// Encoding.ASCII gives one byte per char, so the length written above matches the
			// bytes copied. Non-ASCII chars do not read back unchanged.
			byte[] key_name = System.Text.Encoding.ASCII.GetBytes(keys[key_index]);
			Buffer.BlockCopy(key_name, 0, raw_save_data, buffer_offset, num_key_chars);
			buffer_offset += key_name.Length;
		}

		return raw_save_data;
	}

	private static void populate_dictionary<T>(byte[] raw_save_data, ref Dictionary<string, T> dictionary, ref int save_data_byte_index)
	{
		// Update the dictionary from the byte array. Use the byte index that was passed in to store our place for future file loads:
		int num_save_values = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
		// Bound check: the count must be between 0 and payload length / 12. For example, a
		// 120-byte payload allows at most 10 entries per section. On failure the dictionary is set
		// to null, which parse_data takes as the error signal.
		if (num_save_values < 0 || num_save_values > raw_save_data.Length / FILE_HEADER_SIZE)
		{
			log_error(string.Format("SaveStateExporter::populate_dictionary : Invalid num_save_values [{0}] for dictionary of type {1}", num_save_values.ToString(), typeof(T).ToString()));
			dictionary = null;
			return;
		}
		save_data_byte_index += sizeof(int);

		T[] dictionary_values = new T[num_save_values];
		// The values are one contiguous block. For example, 3 doubles means 24 bytes copied
		// straight into the double[].
		int total_value_size = num_save_values * get_size_of_type<T>();
		// For an unsupported T the size is 0, so no value bytes are consumed, matching
		// serialize_dictionary.
		Buffer.BlockCopy(raw_save_data, save_data_byte_index, dictionary_values, 0, total_value_size);
		save_data_byte_index += total_value_size;

		string[] dictionary_keys = new string[num_save_values];
		for (int key_index = 0; key_index < num_save_values; key_index++)
		{
			int num_key_chars = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
			save_data_byte_index += sizeof(int);

			byte[] key_char_array = new byte[num_key_chars];
			Buffer.BlockCopy(raw_save_data, save_data_byte_index, key_char_array, 0, num_key_chars);
			save_data_byte_index += num_key_chars;

			// Convert the bytes to an ASCII string
			dictionary_keys[key_index] = System.Text.Encoding.ASCII.GetString(key_char_array);
		}

		// Rebuild the dictionaries:
		dictionary = new Dictionary<string, T>(num_save_values);
		for (int value_index = 0; value_index < num_save_values; value_index++)
		{
			string dictionary_key = dictionary_keys[value_index];
			// Indexer assignment means a repeated key keeps its last value instead of throwing.
			dictionary[dictionary_key] = dictionary_values[value_index];
		}
	}

	/// <summary>
	/// Same layout as serialize_dictionary, except each value is variable length: a uint length,
	/// then ASCII bytes. Example: {"a": "xyz"} gives 4 + (4 + 3) + (4 + 1) = 16 bytes.
	/// </summary>
	private static byte[] serialize_string_dictionary(Dictionary<string, string> dictionary)
	{
		if (dictionary == null)
		{
			log_error("SaveStateExporter: Dictionary was null!");
			return new byte[0];
		}

		byte[] raw_save_data = null;
		int num_keys = dictionary.Count;

		// Serialize the keys and values into different data sets, keep running sums of how large each data set will be
		List<string> keys = new List<string>(num_keys);
		List<string> values = new List<string>(num_keys);

		// Serialize the keys and values into different data sets, keep running sums of how large each data set will be
		uint total_value_length = (uint)(num_keys * sizeof(uint));
		// Both running sums start at 4 bytes per entry for the length prefixes, and the loop adds
		// the string lengths.
		uint total_key_length = (uint)(num_keys * sizeof(uint));

		foreach (KeyValuePair<string, string> kvp in dictionary)
		{
			keys.Add(kvp.Key);
			values.Add(kvp.Value);

			// How many bytes will the string will take up in the file (assume each character is 1 byte, because currently it is an ASCII string being used)
			total_key_length += (uint)kvp.Key.Length;
			total_value_length += (uint)kvp.Value.Length;
		}

		uint total_data_size = (uint)sizeof(int) + total_key_length + total_value_length;

		raw_save_data = new byte[total_data_size];

		// Write the number of keys to the first position in the byte array:
		byte[] num_keys_in_file = BitConverter.GetBytes(num_keys);
		Buffer.BlockCopy(num_keys_in_file, 0, raw_save_data, 0, sizeof(int));

		// Write the values to the byte array:
		int raw_data_buffer_index = sizeof(int);
		for (int key_index = 0; key_index < values.Count; key_index++)
		{
			uint value_length = (uint)values[key_index].Length;
			byte[] value_length_data = BitConverter.GetBytes(value_length);
			Buffer.BlockCopy(value_length_data, 0, raw_save_data, raw_data_buffer_index, sizeof(uint));
			raw_data_buffer_index += sizeof(uint);

			byte[] value_data = System.Text.Encoding.ASCII.GetBytes(values[key_index]);
			// One byte per char under ASCII, so value_length equals value_data.Length.
			Buffer.BlockCopy(value_data, 0, raw_save_data, raw_data_buffer_index, (int)value_length);
			raw_data_buffer_index += value_data.Length;
		}

		// Write the keys to the byte array:
		for (int key_index = 0; key_index < num_keys; key_index++)
		{
			int num_key_chars = keys[key_index].Length;
			byte[] key_length = BitConverter.GetBytes(num_key_chars);
			Buffer.BlockCopy(key_length, 0, raw_save_data, raw_data_buffer_index, sizeof(int));
			raw_data_buffer_index += sizeof(int);

			byte[] key_name = System.Text.Encoding.ASCII.GetBytes(keys[key_index]);
			Buffer.BlockCopy(key_name, 0, raw_save_data, raw_data_buffer_index, num_key_chars);
			raw_data_buffer_index += key_name.Length;
		}

		return raw_save_data;
	}

	private static void populate_string_dictionary(byte[] raw_save_data, ref Dictionary<string, string> dictionary, ref int save_data_byte_index)
	{
		// Update the dictionary from the byte array. Use the byte index that was passed in to store our place for future file loads:
		int num_save_values = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
		// Same bound as populate_dictionary, using the length of the whole payload, not just this
		// section.
		if (num_save_values < 0 || num_save_values > raw_save_data.Length / FILE_HEADER_SIZE)
		{
			log_error(string.Format("SaveStateExporter::populate_dictionary : Invalid num_save_values [{0}] for string dictionary", num_save_values.ToString()));
			dictionary = null;
			return;
		}
		save_data_byte_index += sizeof(int);

		string[] dictionary_values = new string[num_save_values];
		for (int value_index = 0; value_index < num_save_values; value_index++)
		{
			// Written as a uint and read back as an int. The two agree for any length below 2^31.
			int value_length = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
			save_data_byte_index += sizeof(int);

			byte[] string_char_array = new byte[value_length];
			Buffer.BlockCopy(raw_save_data, save_data_byte_index, string_char_array, 0, value_length);
			save_data_byte_index += value_length;

			dictionary_values[value_index] = System.Text.Encoding.ASCII.GetString(string_char_array);
		}

		string[] dictionary_keys = new string[num_save_values];
		for (int key_index = 0; key_index < num_save_values; key_index++)
		{
			int num_key_chars = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
			save_data_byte_index += sizeof(int);

			byte[] key_char_array = new byte[num_key_chars];
			Buffer.BlockCopy(raw_save_data, save_data_byte_index, key_char_array, 0, num_key_chars);
			save_data_byte_index += num_key_chars;

			// Convert the bytes to an ASCII string
			dictionary_keys[key_index] = System.Text.Encoding.ASCII.GetString(key_char_array);
		}

		// Rebuild the dictionaries:
		dictionary = new Dictionary<string, string>(num_save_values);
		for (int value_index = 0; value_index < num_save_values; value_index++)
		{
			string dictionary_key = dictionary_keys[value_index];
			// A repeated key keeps the last value read, as in populate_dictionary.
			dictionary[dictionary_key] = dictionary_values[value_index];
		}
	}

	/// <summary>
	/// Gives the byte width of each value type the serializers copy with Buffer.BlockCopy. Any
	/// other type is logged and gets 0.
	/// </summary>
	private static int get_size_of_type<T>()
	{
		Type the_type = typeof(T);
		if (the_type == typeof(int))
			return sizeof(int);
		if (the_type == typeof(uint))
			return sizeof(uint);
		if (the_type == typeof(float))
			return sizeof(float);
		if (the_type == typeof(double))
			return sizeof(double);

		log_error("SaveStateExporter: Unsupported Type: " + the_type);
		return 0;
	}

	private static void concatenate_data(byte[] source_buffer, byte[] target_buffer, ref uint target_offset)
	{
		// Copies the whole source at target_offset and advances the offset by its length, so
		// consecutive calls lay buffers end to end.
		Buffer.BlockCopy(source_buffer, 0, target_buffer, (int)target_offset, source_buffer.Length);
		target_offset += (uint)source_buffer.Length;
	}

	/// <summary>
	/// Slot positions in the uint header. NumIndices (3) is the slot count behind FILE_HEADER_SIZE
	/// and the header arrays. Reordering the slots changes where existing files are read from.
	/// </summary>
	private enum FileHeaderIndices : byte
	{
		HeaderSizeIndex = 0, // In Bytes
		SaveFileVersion,
		FileEncryptionIndex,
		NumIndices
	}
}

using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Sampler that fires off at a fixed interval and logs statistics into a CSV file in persistent data directory.
/// </summary>
public static class StatisticsSampler
{
    /// <summary>
    /// File name of CSV file.
    /// </summary>
    private const string CSV_FILENAME = "VelrerioStatistics.csv";

    /// <summary>
    /// Comma column deliminator.
    /// </summary>
    private const string COLUMN_DELIMINATOR = ",";

    /// <summary>
    /// Field key for total time played.
    /// </summary>
    private const string KEY_TIME = "Total Time";

    /// <summary>
    /// Field key for lifetime soft currency earned.
    /// </summary>
    private const string KEY_CURRENCY_SOFT_EARNED = "Lifetime Soft Currency Earned";

    /// <summary>
    /// Field key for current soft currency amount.
    /// </summary>
    private const string KEY_CURRENCY_SOFT_AMOUNT = "Current Liquid Soft Currency";

    /// <summary>
    /// Timeline samples.
    /// </summary>
    private static List<Dictionary<string, object>> s_samples = null;

    /// <summary>
    /// Setup the sampler.
    /// </summary>
    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public static void setup()
    {
        // Setup and sample are stripped from builds without DEBUG or UNITY_EDITOR, so callers
        // compile away. 300 is only the starting capacity.
        s_samples = new List<Dictionary<string, object>>(300);
    } // setup()

    /// <summary>
    /// Fire off a sample and include in the CSV file.
    /// </summary>
    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public static void sample()
    {
        // The new empty sample must be added before the set_field calls, which always write into
        // the last entry.
        s_samples.Add(new Dictionary<string, object>());
        set_field(KEY_TIME, Main.PlayTimeSeconds);
        set_field(KEY_CURRENCY_SOFT_EARNED, Statistics.get_num_acquired(PlayerResourceType.CurrencySoft));
        set_field(KEY_CURRENCY_SOFT_AMOUNT,
                  MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.CurrencySoft));
        // Every call rewrites the file from the buffered samples and then clears them, so each
        // append holds one row.
        output_csv();
    } // sample()

    /// <summary>
    /// Sets a field of the last sample point.
    /// </summary>
    /// <param name="field_key">Field key.</param>
    /// <param name="field_value">Field value.</param>
    private static void set_field(string field_key, object field_value)
    {
        if (s_samples.Count == 0)
        {
            return;
        }
        // Setting a key again on the same sample replaces its earlier value.
        s_samples[s_samples.Count - 1][field_key] = field_value;
    } // set_field()

    /// <summary>
    /// Gets a distinct list of all fields used in sampling.
    /// </summary>
    /// <returns>The field list.</returns>
    private static List<string> get_field_list()
    {
        // Columns keep first-seen order. List.Contains makes this quadratic, which is fine for a
        // few fields.
        List<string> list = new List<string>();
        foreach (Dictionary<string, object> dict in s_samples)
        {
            foreach (string s in dict.Keys)
            {
                if (!list.Contains(s))
                {
                    list.Add(s);
                }
            }
        }
        return list;
    } // get_field_list()

    /// <summary>
    /// Creates a CSV string list that represents the collected samples.
    /// </summary>
    /// <param name="write_header"><c>true</c> if the header line with column names should be written; otherwise,
    /// <c>false</c>.</param>
    /// <returns>The csv list.</returns>
    private static List<string> create_csv_list(bool write_header)
    {
        List<string> list = new List<string>(s_samples.Count + 1);
        List<string> field_list = get_field_list();
        int num_fields = field_list.Count;
        if (write_header)
        {
            string header = string.Empty;
            for (int i = 0; i < num_fields; i++)
            {
                if (i != 0)
                {
                    header += COLUMN_DELIMINATOR;
                }
                header += field_list[i];
            }
            list.Add(header);
        }
        StringBuilder sb = new StringBuilder();
        foreach (Dictionary<string, object> dict in s_samples)
        {
            sb.Length = 0;
            for (int i = 0; i < num_fields; i++)
            {
                if (i != 0)
                {
                    sb.Append(COLUMN_DELIMINATOR);
                }
                if (dict.ContainsKey(field_list[i]))
                {
                    // A sample missing a field leaves an empty cell so the columns stay aligned.
                    // Values are written with ToString and are not quoted or escaped.
                    sb.Append(dict[field_list[i]]);
                }
            }
            list.Add(sb.ToString());
        }
        // The buffer is cleared here even if the file write later throws, so a failed write loses
        // those samples.
        s_samples.Clear();
        return list;
    } // create_csv_list()

    /// <summary>
    /// Outputs to CSV file, appending if it already exists.
    /// </summary>
    private static void output_csv()
    {
        string path = Application.persistentDataPath + "/" + CSV_FILENAME;
        // The header is written only when the file is new. If the field set changes later, the old
        // header no longer matches the new rows.
        bool write_header = !File.Exists(path);
        List<string> csv_line_list = create_csv_list(write_header);
        // The true argument opens the file to append rather than overwrite.
        using (StreamWriter stream_writer = new StreamWriter(path, true))
        {
            foreach (string s in csv_line_list)
            {
                stream_writer.WriteLine(s);
            }
        }
    } // output_csv()

    /// <summary>
    /// Milestone information.
    /// </summary>
    private class MilestoneInfo
    {
        /// <summary>
        /// Gets or sets the building index.
        /// </summary>
        public int BuildingIndex { get; set; }

        /// <summary>
        /// Gets or sets the tier.
        /// </summary>
        public int Tier { get; set; }
    } // MilestoneInfo
} // StatisticsSampler

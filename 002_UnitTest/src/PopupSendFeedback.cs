/*
 * Feedback popup that emails the player's message and diagnostics over SMTP. Opening the popup
 * writes the game save, two A/B variable JSON files and a failed-call log into the save directory,
 * and closing it deletes the last three of those files. A send is validated (except in the editor)
 * and then runs as a coroutine: it composes a MailMessage with a multi-section body and four
 * attachments, sends it asynchronously, and polls the static s_is_sending flag until callback
 * clears it. The static fields outlive any one popup, so the failure count and the clear-fields
 * flag carry over between sends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using UnityEngine;

using fastJSON;

public class PopupSendFeedback : PopupBase
{
    private const string EDITOR_EMAIL = "editor@dalratec.com";
    private const string DEVELOPER_EMAIL = "editor@dalratec.com, Testers@dalratec.com";

    private const string GENERIC_BODY = "<empty>";
    private const string GENERIC_EMAIL = "user@mail.com";

    private const string FILE_NAME_GAME_SAVE = "VelrerioShare";
    private const string FILE_NAME_ABV = "VelrerioABV.json";
    private const string FILE_NAME_ABV_CACHED = "VelrerioABV.Cached.json";
    private const string FILE_NAME_FAILED_CALLS = "VelrerioFailedCalls.json";

    private const string SEPARATOR = "\n\n--------------------\n\n";

    /// <summary>
    /// One cached WaitForSeconds shared by every send; it keeps the result message on screen for
    /// two seconds before the popup dismisses itself.
    /// </summary>
    private static readonly WaitForSeconds DISMISS_DELAY = new WaitForSeconds(2.0f);

    /// <summary>
    /// Pressing send sets this false, and only a successful callback sets it true again. So if the
    /// popup is reopened after a failed send, or after a send that failed validation, the previous
    /// subject, email and body are kept.
    /// </summary>
    private static bool s_clear_fields = true;
    private static string s_error_string = null;
    /// <summary>
    /// Each exception while composing or starting the send adds one, and so does each error or
    /// cancelled callback. A successful callback resets it to zero. IsAvailable turns false once it
    /// reaches FEEDBACK_FAIL_LIMIT.
    /// </summary>
    private static int s_fail_count = 0;
    /// <summary>
    /// Set true before sending, and cleared either by callback or by a setup exception;
    /// send_coroutine yields one frame at a time until it is false.
    /// </summary>
    private static bool s_is_sending = false;

    [SerializeField] private GameObject m_display_message;
    [SerializeField] private GameObject m_display_sending;
    [SerializeField] private GameObject m_display_spinner;

    [SerializeField] private UIButton m_button_developer;

    [SerializeField] private UIInput m_input_body;
    [SerializeField] private UIInput m_input_email;
    [SerializeField] private UIInput m_input_subject;

    [SerializeField] private UILabel m_label_sending;

    /// <summary>
    /// Absolute paths set in on_show_start. send_coroutine attaches these files and
    /// on_dismiss_start deletes them, so both must run after a show.
    /// </summary>
    private string m_file_path_abv;
    private string m_file_path_abv_cached;
    private string m_file_path_failed_calls;

    /// <summary>
    /// True only when every sender and recipient A/B string is non-empty, the port is positive, and
    /// the failure count is below the limit. For example, with a limit of 3 it turns false once
    /// s_fail_count reaches 3, and stays false until a successful callback resets the count.
    /// </summary>
    public static bool IsAvailable
    {
        get
        {
            return !string.IsNullOrEmpty(ABVariables.FEEDBACK_RECIPIENT_EMAIL.Value) &&
                   !string.IsNullOrEmpty(ABVariables.FEEDBACK_SENDER_EMAIL.Value) &&
                   !string.IsNullOrEmpty(ABVariables.FEEDBACK_SENDER_HOST.Value) &&
                   !string.IsNullOrEmpty(ABVariables.FEEDBACK_SENDER_PASSWORD.Value) &&
                   !string.IsNullOrEmpty(ABVariables.FEEDBACK_SENDER_USER_NAME.Value) &&
                   ABVariables.FEEDBACK_SENDER_PORT.Value > 0 &&
                   s_fail_count < ABVariables.FEEDBACK_FAIL_LIMIT.Value;
        }
    }

    /// <summary>
    /// Debug shortcut, since on_show_start shows its button only in debug builds. Instead of
    /// rejecting a bad body or email it substitutes placeholder values, then puts EDITOR_EMAIL in
    /// the subject. That subject has no spaces and ends with the suffix send_coroutine checks, so
    /// the subject itself becomes the recipient.
    /// </summary>
    public void on_developer_click()
    {
        // validate the body text
        m_input_body.value = m_input_body.value.Trim();

        if (string.IsNullOrEmpty(m_input_body.value) || m_input_body.value.ToLower() == GENERIC_BODY)
        {
            m_input_body.value = "Developer Mail";
        }

        // validate the email
        m_input_email.value = m_input_email.value.Trim().Replace(" ", string.Empty);

        if (string.IsNullOrEmpty(m_input_email.value) ||
            m_input_email.value.ToLower() == GENERIC_EMAIL ||
            !m_input_email.value.Contains("@") ||
            !m_input_email.value.Contains("."))
        {
            m_input_email.value = "developer@dalratec.com";
        }

        m_input_subject.value = EDITOR_EMAIL;

        on_send_click();
    }

    public void on_send_click()
    {
        // Cleared before any validation, so the typed fields survive a reopen unless a later send
        // succeeds.
        s_clear_fields = false;

        // In the editor every check below is skipped, and whatever the fields hold is sent.
        if (UnityEngine.Application.isEditor)
        {
            StartCoroutine(send_coroutine());
            return;
        }

        // validate the body text
        m_input_body.value = m_input_body.value.Trim();

        // The comparison ignores case, so the GENERIC_BODY placeholder is rejected however it is
        // typed.
        if (string.IsNullOrEmpty(m_input_body.value) || m_input_body.value.ToLower() == GENERIC_BODY)
        {
            MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>().show(Localization.Get("TITLE_ERROR"), Localization.Get("ERROR_INVALID_FEEDBACK_BODY"), null, UIShowSource.Untracked);
            return;
        }

        // validate the subject
        m_input_subject.value = m_input_subject.value.Trim();

        if (string.IsNullOrEmpty(m_input_subject.value))
        {
            MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>().show(Localization.Get("TITLE_ERROR"), Localization.Get("ERROR_INVALID_FEEDBACK_SUBJECT"), null, UIShowSource.Untracked);
            return;
        }

        // validate the email
        m_input_email.value = m_input_email.value.Trim().Replace(" ", string.Empty);

        // A loose check: any value containing both "@" and "." passes (for example "a@b."), while
        // an empty value or the GENERIC_EMAIL placeholder in any case is rejected.
        if (string.IsNullOrEmpty(m_input_email.value) ||
            m_input_email.value.ToLower() == GENERIC_EMAIL ||
            !m_input_email.value.Contains("@") ||
            !m_input_email.value.Contains("."))
        {
            MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>().show(Localization.Get("TITLE_ERROR"), Localization.Get("ERROR_INVALID_FEEDBACK_EMAIL"), null, UIShowSource.Untracked);
            return;
        }

        StartCoroutine(send_coroutine());
    }

    protected override void on_show_start()
    {
        base.on_show_start();
        {
            // save the feedback data into a file
            string internal_path = SaveStateExporter.get_save_file_directory();
            m_file_path_abv = internal_path + "/" + FILE_NAME_ABV;
            m_file_path_abv_cached = internal_path + "/" + FILE_NAME_ABV_CACHED;
            m_file_path_failed_calls = internal_path + "/" + FILE_NAME_FAILED_CALLS;

            // The game save is written by SaveSystem under FILE_NAME_GAME_SAVE, and send_coroutine
            // finds it through SaveStateExporter.get_save_file_path. on_dismiss_start does not
            // delete it.
            SaveSystem.save_game_state(FILE_NAME_GAME_SAVE);
            save_ab_variables(m_file_path_abv, ABTestManager.VariableValueType.CACHED_OR_DEFAULT);
            save_ab_variables(m_file_path_abv_cached, ABTestManager.VariableValueType.CACHED_OR_DEFAULT);
            save_failed_calls(m_file_path_failed_calls);
        }

        NGUITools.SetActive(m_button_developer, UnityEngine.Debug.isDebugBuild);

        NGUITools.SetActive(m_display_message, true);
        NGUITools.SetActive(m_display_sending, false);
        NGUITools.SetActive(m_display_spinner, false);

        // s_clear_fields starts true, so the fields are blank on first open and after any
        // successful send.
        if (s_clear_fields)
        {
            m_input_subject.value = string.Empty;
            m_input_email.value = string.Empty;
            m_input_body.value = string.Empty;
        }
    }

    protected override void on_dismiss_start()
    {
        base.on_dismiss_start();
        {
            // delete all of the save files
            try
            {
                // Each delete has its own try block, so an error on one file does not stop the
                // others, and errors are discarded.
                if (File.Exists(m_file_path_abv))
                {
                    File.Delete(m_file_path_abv);
                }
            }
            catch (Exception e)
            {
            }

            try
            {
                if (File.Exists(m_file_path_abv_cached))
                {
                    File.Delete(m_file_path_abv_cached);
                }
            }
            catch (Exception e)
            {
            }

            try
            {
                if (File.Exists(m_file_path_failed_calls))
                {
                    File.Delete(m_file_path_failed_calls);
                }
            }
            catch (Exception e)
            {
            }
        }
    }

    /// <summary>
    /// Builds the account section of the body: account ids, then login status, then one "TypeName :
    /// state" line for each server data manager. A manager that is not ready to load reads Waiting,
    /// one that is set up reads Loaded, and any other reads Loading. The final Trim drops the
    /// trailing newline.
    /// </summary>
    private string fetch_login_info()
    {
        StringBuilder strb = new StringBuilder(1024);

        strb.AppendLine("GC ID: " + Singleton<AccountsManager>.Instance.GCID);
        strb.AppendLine("User GUID: " + UserIDs.get_user_id(UserIDType.GUID));
        strb.AppendLine("User Battle ID: " + Main.MetaGamePlayer.BattleID);
        strb.AppendLine("Login Status: " + EnumCache.LOGIN_STATUS[Main.MetaGamePlayer.LoginStatus]);

        var server_data_managers = Main.ServerDataManagers;

        if (server_data_managers != null)
        {
            for (int i = 0; i < server_data_managers.Count; i++)
            {
                var server_data_manager = server_data_managers[i];
                string side_case = null;

                if (!server_data_manager.IsReadyToLoad)
                {
                    side_case = "Waiting";
                }
                else if (server_data_manager.IsSetup)
                {
                    side_case = "Loaded";
                }
                else
                {
                    side_case = "Loading";
                }

                strb.Append(string.Format("{0} : {1}\n", server_data_manager.GetType().Name, side_case));
            }
        }

        return strb.ToString().Trim();
    }

    /// <summary>
    /// Builds the device and build section, with one "Label: value" line per property, trimmed like
    /// fetch_login_info.
    /// </summary>
    private string fetch_system_info()
    {
        StringBuilder strb = new StringBuilder(1024);

        strb.AppendLine("Version: " + StringDefinitions.build_version_number());
        strb.AppendLine("Advertiser ID: " + Main.AdvertiserID);
        strb.AppendLine("Vendor ID: " + DeviceUtilities.vendor_id);
        strb.AppendLine("Device Model: " + SystemInfo.deviceModel);
        strb.AppendLine("Device Name: " + SystemInfo.deviceName);
        strb.AppendLine("Device Type: " + SystemInfo.deviceType);
        strb.AppendLine("Device Unique Identifier: " + DeviceUtilities.system_info_device_unique_identifier);
        strb.AppendLine("Graphics Device ID: " + SystemInfo.graphicsDeviceID);
        strb.AppendLine("Graphics Device Name: " + SystemInfo.graphicsDeviceName);
        strb.AppendLine("Graphics Device Type: " + SystemInfo.graphicsDeviceType);
        strb.AppendLine("Graphics Device Vendor: " + SystemInfo.graphicsDeviceVendor);
        strb.AppendLine("Graphics Memory Size: " + SystemInfo.graphicsMemorySize);
        strb.AppendLine("Graphics Multi Threaded: " + SystemInfo.graphicsMultiThreaded);
        strb.AppendLine("Graphics Shader Level: " + SystemInfo.graphicsShaderLevel);
        strb.AppendLine("Max Texture Size: " + SystemInfo.maxTextureSize);
        strb.AppendLine("Operating System: " + SystemInfo.operatingSystem);
        strb.AppendLine("Processor Count: " + SystemInfo.processorCount);
        strb.AppendLine("Processor Frequency: " + SystemInfo.processorFrequency);
        strb.AppendLine("Processor Type: " + SystemInfo.processorType);
        strb.AppendLine("Supports Accelerometer: " + SystemInfo.supportsAccelerometer);
        strb.AppendLine("System Memory Size: " + SystemInfo.systemMemorySize);
        strb.AppendLine("Data Path: " + Application.dataPath);

        return strb.ToString().Trim();
    }

    /// <summary>
    /// Body layout: the user's message, the email line, login info, system info and game info,
    /// joined by SEPARATOR (a dashed line between blank lines).
    /// </summary>
    private string fetch_body_text()
    {
        StringBuilder strb = new StringBuilder(8192);

        strb.Append(m_input_body.value.Trim());

        strb.Append(SEPARATOR);

        strb.Append("Email: " + m_input_email.value.Trim());

        strb.Append(SEPARATOR);

        strb.Append(fetch_login_info());

        strb.Append(SEPARATOR);

        strb.Append(fetch_system_info());

        strb.Append(SEPARATOR);

        strb.Append(MonoBehaviourSingleton<GameMetrics>.Instance.fetch_game_info());

        return strb.ToString().Trim();
    }

    /// <summary>
    /// Writes only the first JSON string returned, pretty-printed with a four-space indent. No file
    /// is written when the list is empty or the formatted text is empty, and write exceptions are
    /// discarded.
    /// </summary>
    private void save_ab_variables(string file_path, ABTestManager.VariableValueType value_type = ABTestManager.VariableValueType.CACHED_OR_DEFAULT)
    {
        List<string> jsons = ABTestManager.get_all_variables_as_json(int.MaxValue, value_type);

        if (jsons.Count == 0)
        {
            return;
        }

        string json = JSONFormatter.format(jsons[0], "    ");

        if (string.IsNullOrEmpty(json))
        {
            return;
        }

        try
        {
            File.WriteAllText(file_path, json);

            return;
        }
        catch (Exception e)
        {
        }
    }

    /// <summary>
    /// Writes a JSON array by hand, one object per failed call with request, reply, error_code,
    /// error_message and, when present, server_time. Nothing is written for a null or empty list.
    /// For example, two calls give "[{...},{...}]", with a comma only between entries.
    /// </summary>
    private void save_failed_calls(string file_path)
    {
        if (RESTfulServerCallManager.FailedCallList == null)
        {
            return;
        }

        int count = RESTfulServerCallManager.FailedCallList.Count;

        if (count == 0)
        {
            return;
        }

        try
        {
            using (StreamWriter stream_writer = new StreamWriter(file_path))
            {
                stream_writer.Write("[");

                for (int i = 0; i < count; i++)
                {
                    RESTfulServerCallBase server_call = RESTfulServerCallManager.FailedCallList[i];

                    stream_writer.Write("{\"request\":");
                    stream_writer.Write(((IDictionary)server_call.Data).to_json());

                    stream_writer.Write(",\"reply\":");
                    stream_writer.Write(((IDictionary)server_call.ResponseData).to_json());

                    stream_writer.Write(",\"error_code\":\"" + server_call.ResponseErrorCode + "\"");
                    stream_writer.Write(",\"error_message\":\"{0}\"", server_call.ResponseErrorMessage);

                    if (server_call.ServerTime.HasValue)
                    {
                        stream_writer.Write(",\"server_time\":\"" + server_call.ServerTime + "\"");
                    }

                    stream_writer.Write("}");

                    if (i < (count - 1))
                    {
                        stream_writer.Write(",");
                    }
                }
                
                stream_writer.Write("]");
            }

            return;
        }
        catch (Exception e)
        {
        }
    }

    /// <summary>
    /// Attaches the file as generic binary and copies its creation, write and access times into the
    /// attachment's content disposition.
    /// </summary>
    private void add_file(string file_name, MailMessage mail)
    {
        Attachment attachment = new Attachment(file_name, "application/octet-stream");

        System.Net.Mime.ContentDisposition cd = attachment.ContentDisposition;
        cd.CreationDate = File.GetCreationTime(file_name);
        cd.ModificationDate = File.GetLastWriteTime(file_name);
        cd.ReadDate = File.GetLastAccessTime(file_name);

        mail.Attachments.Add(attachment);
    }

    private IEnumerator send_coroutine()
    {
        // Input stays disabled for the rest of the send; the coroutine ends by dismissing the
        // popup rather than by re-enabling input.
        disable_input(this);

        NGUITools.SetActive(m_display_message, false);
        NGUITools.SetActive(m_display_sending, true);
        NGUITools.SetActive(m_display_spinner, true);

        m_label_sending.text = Localization.Get("DESCRIPTION_SEND_FEEDBACK_INFO");

        // Yields one frame so the sending display and spinner render before the mail is composed.
        yield return null;

        MailMessage mail = new MailMessage();
        s_is_sending = true;

        // fetch the id of the person from the email
        string id = m_input_email.value.Trim();

        int index_of_amp = id.IndexOf('@');

        if (index_of_amp > 0)
        {
            id = id.Substring(0, index_of_amp);
        }

        id = id.ToUpper();

        // fetch the subject
        string subject = m_input_subject.value.Trim();

        // choose the email address to send the feedback to
        string email = ABVariables.FEEDBACK_RECIPIENT_EMAIL.Value;

        // Recipient priority: first a single-word subject ending in the checked suffix, then
        // EDITOR_EMAIL in the editor, then DEVELOPER_EMAIL in debug builds, and otherwise the
        // FEEDBACK_RECIPIENT_EMAIL A/B value.
        if (!subject.Contains(" ") && subject.ToLower().EndsWith("@dalratec.com"))
        {
            email = subject;
        }
        else if (UnityEngine.Application.isEditor)
        {
            email = EDITOR_EMAIL;
        }
        else if (Debug.isDebugBuild)
        {
            email = DEVELOPER_EMAIL;
        }

        try
        {
            // compose the email
            mail.From = new MailAddress(ABVariables.FEEDBACK_SENDER_EMAIL.Value);
            // MailAddressCollection.Add accepts a comma-separated list, so DEVELOPER_EMAIL adds
            // two recipients.
            mail.To.Add(email);
            // The subject is a fixed tag with the id in brackets, then two spaces and the user's
            // subject.
            mail.Subject = string.Format("[Clash Tactics::{0}]  {1}", id, m_input_subject.value.Trim());
            mail.Body = fetch_body_text();

            // The attachments are read from the paths written in on_show_start. An exception
            // anywhere in this block is caught below and counted as a failure, but the send step
            // after it still runs.
            add_file(SaveStateExporter.get_save_file_path(FILE_NAME_GAME_SAVE), mail);
            add_file(m_file_path_abv, mail);
            add_file(m_file_path_abv_cached, mail);
            add_file(m_file_path_failed_calls, mail);
        }
        catch (Exception e)
        {
            s_fail_count++;
        }

        // Yields another frame between composing and sending.
        yield return null;

        try
        {
            // create the mail client object to send the email
            SmtpClient client = new SmtpClient();

            // Host, port and credentials all come from A/B variables, and SSL is always on.
            client.DeliveryMethod = SmtpDeliveryMethod.Network;
            client.Host = ABVariables.FEEDBACK_SENDER_HOST.Value;
            client.Port = ABVariables.FEEDBACK_SENDER_PORT.Value;
            client.Credentials = new NetworkCredential(ABVariables.FEEDBACK_SENDER_USER_NAME.Value, ABVariables.FEEDBACK_SENDER_PASSWORD.Value);
            client.EnableSsl = true;
            // callback runs when SendAsync completes, and it is the normal place where
            // s_is_sending is cleared.
            client.SendCompleted += new SendCompletedEventHandler(callback);

            // This sets the static process-wide callback, so from here on every SSL connection the
            // app makes accepts only certificates with no policy errors, not just this mail.
            ServicePointManager.ServerCertificateValidationCallback = (object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) =>
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };
            // The token comes back as e.UserState in callback, which puts it in the error text.
            string userState = "send_message";
            client.SendAsync(mail, userState);
        }
        catch (Exception e)
        {
            // If setup or SendAsync throws, the flag is cleared here so the wait loop below exits
            // at once.
            s_fail_count++;
            s_is_sending = false;
        }

        // wait until the bool triggers
        while (s_is_sending)
        {
            yield return null;
        }

        NGUITools.SetActive(m_display_spinner, false);

        // callback zeroes the count on success, so a delivered mail shows success even if
        // composing counted a failure. Any nonzero count shows the error text.
        m_label_sending.text = Localization.Get(s_fail_count == 0 ? "DESCRIPTION_SEND_FEEDBACK_SUCCESS" : "DESCRIPTION_SEND_FEEDBACK_ERROR");

        if (s_fail_count == 0)
        {
            // The failed-call records are flushed only after a successful send.
            RESTfulServerCallManager.flush_failed_calls();
        }

        yield return DISMISS_DELAY;

        // Disposing the attachments and the message after the delay releases their file streams
        // before the popup closes.
        mail.Attachments.Dispose();
        mail.Dispose();
        mail = null;

        dismiss();
    }

    /// <summary>
    /// Records the outcome in static fields. An error or a cancellation adds one to s_fail_count
    /// and stores text in s_error_string. Success zeroes the count and re-enables clearing of the
    /// fields on the next show. In every case s_is_sending is cleared last, which releases the
    /// coroutine's wait loop.
    /// </summary>
    private void callback(object sender, AsyncCompletedEventArgs e)
    {
        // get the unique identifier for this asynchronous operation
        string token = (string)e.UserState;

        if (e.Error != null)
        {
            s_error_string = string.Format("PopupSendFeedback: {0}] {1}", token, e.Error.ToString());
            s_fail_count++;
        }
        else if (e.Cancelled)
        {
            s_error_string = string.Format("PopupSendFeedback: [{0}] Send canceled", token);
            s_fail_count++;
        }
        else
        {
            s_fail_count = 0;
            s_clear_fields = true;
        }

        s_is_sending = false;
    }
}

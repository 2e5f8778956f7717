using UnityEngine;
using System;
using Zenmetor.Localization;
using CoreTech.NativeUtilities;
using System.Collections.Generic;

public class LoadingSceneLogic : MonoBehaviour
{
    const float PLUGIN_ARBITRARY_PROGRESS = 0.3f;

    #region Variables
    [SerializeField] string m_scene_name;
    [SerializeField] UILabel m_label_hints;
    [SerializeField] int m_advertiser_id_timeout;
    [SerializeField] int m_leanplum_download_timeout;
    [SerializeField] int m_leanplum_start_timeout;
    [SerializeField] bool m_editor_leanplum_disabled;
    [SerializeField] bool m_editor_wait_for_key;

    bool m_is_ab_test_manager_download_finished;

    bool m_is_activating;
    #endregion

    #region Properties
    public static float LeanplumTimeStart { get; private set; }
    public static bool LoadingSceneShown { get; private set; }

    #endregion

    #region Methods
    static void on_static_downloads_finished_listener()
    {
        ABTestManager.OnDownloadsFinished -= on_static_downloads_finished_listener;
        track_leanplum_metrics("DownloadTime");
    }

    static void track_leanplum_metrics(string key)
    {
        string metric_value = (Time.realtimeSinceStartup - LeanplumTimeStart).ToString();
        var ab_data = new Dictionary<string, string>();
        ab_data[key] = metric_value;
        GameMetrics.track_event(new MetricEventData("Leanplum", "Plugins", ab_data));
    }

    void change_text()
    {
        m_label_hints.text = StringDefinitions.get_loading_screen_string_meta();
    }

    void activate_scene()
    {
        if (m_is_activating)
        {
            return;
        }

        Debug.Log(string.Format("--- Activating Main Scene --- Time: {0} ---",
                                 Time.realtimeSinceStartup.ToString("N4")));
        m_is_activating = true;
        UnityEngine.SceneManagement.SceneManager.LoadScene(m_scene_name);
    }

    void init_leanplum(string id)
    {
        Debug.Log(string.Format("--- Initializing Leanplum --- Time: {0} ---", 
                                 Time.realtimeSinceStartup.ToString("N4")));

        LeanplumTimeStart = Time.realtimeSinceStartup;
        Singleton<ABTestManager>.Instance.set_network_timeout(m_leanplum_start_timeout, m_leanplum_download_timeout);
        ABTestManager.OnDownloadsFinished += on_downloads_finished_listener;
        ABTestManager.OnDownloadsFinished += on_static_downloads_finished_listener;

        try
        {
            Singleton<ABTestManager>.Instance.initialize(id);
            StartCoroutine(leanplum_time_out_coroutine());
        }
        catch (Exception e)
        {
            track_leanplum_metrics(e.ToString());
            activate_scene();
        }
    }
    #endregion

    #region Coroutines
    System.Collections.IEnumerator leanplum_time_out_coroutine()
    {
        var time_out = Mathf.Max(m_leanplum_start_timeout, m_leanplum_download_timeout);
        yield return new WaitForSeconds(time_out);
        if (m_is_ab_test_manager_download_finished)
        {
            yield break;
        }

        track_leanplum_metrics("TimeOut");
        activate_scene();
    }

    System.Collections.IEnumerator advertiser_id_timout_coroutine()
    {
        yield return new WaitForSeconds(m_advertiser_id_timeout);
        if (DeviceUtilities.IsAdvertiserIDObtained)
        {
            yield break;
        }

        activate_scene();
    }

    System.Collections.IEnumerator ui_coroutine()
    {
        // wait until UIManager has been initialized 
        yield return null;

        UIManager.load_language();
        change_text();
    }
    #endregion

    #region Callbacks
    void on_advertiser_id_obtained_listener(string id)
    {
        if (Application.isEditor)
        {
            if (m_editor_leanplum_disabled)
            {
                activate_scene();
                return;
            }

            id = DeviceUtilities.system_info_device_unique_identifier;
        }

        init_leanplum(id);
    }

    void on_downloads_finished_listener()
    {
        Debug.Log(string.Format("--- Leanplum Download Complete --- Time: {0} ---",
                                 Time.realtimeSinceStartup.ToString("N4")));
        m_is_ab_test_manager_download_finished = true;
        ABTestManager.OnDownloadsFinished -= on_downloads_finished_listener;
        activate_scene();
    }
    #endregion

    #region Unity Methods
    void Start()
    {
        if (Debug.isDebugBuild)
        {
            DebugManager.LogLevel = LogLevel.kLogLevelAll;

            #if !NO_FAKE_NATIVE
                if (!DeviceUtilities.is_permission_granted(AndroidDangerousPermissions.kPermissionWriteExternalStorage))
                {
                    DeviceUtilities.check_and_request_permission(AndroidDangerousPermissions.kPermissionWriteExternalStorage);
                }
            #endif
        }

        Debug.Log(string.Format("--- Spinning Up Loading Scene Logic --- Time: {0} ---",
                                 Time.realtimeSinceStartup.ToString("N4")));
        if (Application.isEditor && m_editor_wait_for_key)
        {
            return;
        }

        if (LoadingSceneShown)
        {
            return;
        }

        #if !NO_FAKE_NATIVE
            LoadingSceneShown = true;
        #endif

        try
        {
            DeviceUtilities.OnAdvertiserIDObtained += on_advertiser_id_obtained_listener;
        }
        catch (Exception) {}

        StartCoroutine(advertiser_id_timout_coroutine());
        StartCoroutine(ui_coroutine());
    }

    void OnDestroy()
    {
        ABTestManager.OnDownloadsFinished -= on_downloads_finished_listener;
        DeviceUtilities.OnAdvertiserIDObtained -= on_advertiser_id_obtained_listener;
    }
    #endregion
}

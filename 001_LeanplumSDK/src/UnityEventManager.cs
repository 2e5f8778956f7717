/*
 * Turns Unity lifecycle callbacks into plain C# events, so code that isn't a MonoBehaviour can
 * react to pause, quit and the three update phases. Instance finds or creates a GameObject
 * carrying this component and keeps it across scene loads. The callbacks fire only after Instance
 * has been read at least once. Update and LateUpdate pass Time.deltaTime, and FixedUpdate passes
 * Time.fixedDeltaTime.
 */
using UnityEngine;
using System;

public class UnityEventManager : MonoBehaviour
{
    #region CONST

    private const string EVENT_OBJECT_NAME = "UnityEventManager";

    #endregion CONST

    #region Singleton

    private static UnityEventManager s_instance = null;

    public static UnityEventManager Instance
    {
        get
        {
            // Reuses an existing object of this name and adds the component if that object lacks
            // one, so a single instance survives scene changes.
            if (s_instance == null)
            {
                GameObject obj = GameObject.Find(EVENT_OBJECT_NAME);
                if (obj == null)
                {
                    obj = new GameObject(EVENT_OBJECT_NAME);
                }

                s_instance = obj.GetComponent<UnityEventManager>();
                if (s_instance == null)
                {
                    s_instance = obj.AddComponent<UnityEventManager>();
                }

                DontDestroyOnLoad(obj);
            }

            return s_instance;
        }
    }

    #endregion Singleton

    #region Events

    public event Action<bool> on_unity_pause_event;
    public event Action on_unity_quit_event;
    public event Action<float> on_unity_update_event;
    public event Action<float> on_unity_fixed_update_event;
    public event Action<float> on_unity_late_update_event;

    private void OnApplicationPause(bool paused)
    {
        if (on_unity_pause_event != null)
        {
            on_unity_pause_event(paused);
        }
    }

    private void OnApplicationQuit()
    {
        if (on_unity_quit_event != null)
        {
            on_unity_quit_event();
        }
    }

    private void Update()
    {
        if (on_unity_update_event != null)
        {
            on_unity_update_event(Time.deltaTime);
        }
    }

    private void FixedUpdate()
    {
        if (on_unity_fixed_update_event != null)
        {
            on_unity_fixed_update_event(Time.fixedDeltaTime);
        }
    }

    private void LateUpdate()
    {
        if (on_unity_late_update_event != null)
        {
            on_unity_late_update_event(Time.deltaTime);
        }
    }

    #endregion Events
}

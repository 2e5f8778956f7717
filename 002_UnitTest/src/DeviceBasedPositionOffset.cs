/*
 * Sets this transform's local position at Awake from per-platform config lists. Amazon builds use
 * the Amazon list, iOS builds go to the iPhone handler, and every other platform uses the Google
 * list. In the Amazon and Google lists, the first entry marked AllDevices supplies the offset, and
 * entries that are not marked are skipped.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class DeviceBasedPositionOffset : MonoBehaviour
{
    [SerializeField] List<AmazonConfig> m_amazon_configs = null;
    [SerializeField] List<GoogleConfig> m_google_configs = null;
    [SerializeField] List<iPhoneConfig> m_iphone_configs = null;

    void process_amazon()
    {
        // If no entry is marked AllDevices, the position is left as it is.
        foreach (AmazonConfig config in m_amazon_configs)
        {
            if (config.AllDevices)
            {
                transform.localPosition = config.Offset;
                break;
            }
        }
    }

    void process_google()
    {
        foreach (GoogleConfig config in m_google_configs)
        {
            if (config.AllDevices)
            {
                transform.localPosition = config.Offset;
                break;
            }
        }
    }

    void process_iphone()
    {
    }

    void Awake()
    {
        if (Platforms.IsAmazon)
        {
            process_amazon();
        }
        else if (Platforms.IsiOS)
        {
            process_iphone();
        }
        else
        {
            process_google();
        }
    }

    [Serializable]
    class AmazonConfig
    {
        public bool AllDevices = false;
        public Vector3 Offset = Vector3.zero;
    }

    [Serializable]
    class GoogleConfig
    {
        public bool AllDevices = false;
        public Vector3 Offset = Vector3.zero;
    }

    [Serializable]
    class iPhoneConfig
    {
        public bool AllGenerations = false;
        public UnityEngine.iOS.DeviceGeneration Generation;
        public Vector3 Offset = Vector3.zero;
    }
}

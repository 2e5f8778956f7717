/*
 * Adds the configured offset to the local position once at Awake, only in debug builds.
 */
using UnityEngine;

public class DebugOffset : MonoBehaviour
{
    [SerializeField] Vector3 m_offset = Vector3.zero;

    void Awake()
    {
	    if (UnityEngine.Debug.isDebugBuild)
        {
            transform.localPosition += m_offset;
        }
    }
}

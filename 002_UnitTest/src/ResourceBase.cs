/*
 * Base component for pooled instances: it carries the ResourceID whose ID is the pool key and
 * hands itself back to ResourceManager when it is returned.
 */
using System.Diagnostics;

using UnityEngine;



public class ResourceBase : MonoBehaviour, IPoolResource {
    protected ResourceID m_resource_id;


    public int PoolResourceInt { get { return m_resource_id.ID; } }
    public ResourceID ResourceID {
        get { return m_resource_id; }
        set { m_resource_id = value; }
    }


    /// <summary>
    /// Deactivates first, because ResourceManager only adds the object to its pool list one frame
    /// later.
    /// </summary>
    public virtual void return_to_pool() {
        gameObject.SetActive(false);
        ResourceManager.return_to_pool(this);
    }



    [Conditional("UNITY_EDITOR")]
    public virtual void editor_validate() {
    }
}

/*
 * Serializable reference to an entry in ResourceRecords, holding an integer ID and how many
 * instances ResourceManager should preload. Only IDs above zero count as valid; 0 means no
 * resource. Calls to the editor_validate methods are removed unless UNITY_EDITOR is defined. Those
 * methods repair or clear the ID against a path or directory through ResourceRecords.Instance, or
 * run a component's editor_validate on the referenced prefab. Equality compares IDs alone.
 */
using System;
using System.Diagnostics;
using System.Reflection;

using UnityEngine;



[Serializable]
public class ResourceID {
    [SerializeField] private int m_id;
    [SerializeField] private int m_preload_count;




    public ResourceID() {}

    /// <summary>
    /// Negative ids are ignored and leave m_id at 0, which IsValid reports as invalid.
    /// </summary>
    public ResourceID(int id) {
        if (id < 0) {
            return;
        }
        m_id = id;
    }

    /// <summary>
    /// Only the ID is copied, so the new instance has a PreloadCount of 0; a null source also
    /// leaves the ID at 0.
    /// </summary>
    public ResourceID(ResourceID source) {
        if (source == null) {
            return;
        }
        m_id = source.ID;
    }



    public int ID {
        get { return m_id; }
    }

    public int PreloadCount {
        get { return m_preload_count; }
    }

    public bool IsValid {
        get { return m_id > 0 ? true : false; }
    }




    /// <summary>
    /// Makes the ID agree with path, compared case-insensitively. An invalid ID is first looked up
    /// by path, an ID with no record is cleared to 0, and an ID recorded at another path is
    /// replaced by the path's own ID when it has one. For example, ID 7 recorded at a/b, checked
    /// against a/c that is recorded as 9, ends as 9.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public void editor_validate(string path, UnityEngine.Object context_object = null) {
        if (string.IsNullOrEmpty(path)) {
            return;
        }
        // Inner spaces are removed as well as outer ones, so "a / b" is looked up as "a/b".
        path = path.Trim().Replace(" ", string.Empty);

        if (!IsValid) {
            // Try to find valid id based off of file name.
            var resource_id = ResourceRecords.Instance.get_resource_id(path);
            if (resource_id != null && resource_id.IsValid) {
                m_id = resource_id.ID;
            }
        }

        if (m_id == 0) {
            return;
        }

        // Check if path exists.
        string resource_path = ResourceRecords.Instance.get_path(this.m_id);
        if (string.IsNullOrEmpty(resource_path)) {
            m_id = 0;
            return;
        }
        if (resource_path.ToLower() != path.ToLower()) {
            var resource_id = ResourceRecords.Instance.get_resource_id(path);
            if (resource_id != null && resource_id.IsValid) {
                this.m_id = resource_id.ID;
                resource_path = ResourceRecords.Instance.get_path(this.m_id);
            }
        }
        if (resource_path.ToLower() != path.ToLower()) {
            return;
        }
    }

    /// <summary>
    /// Clears the ID unless its recorded path starts with path, ignoring case. Directory ui/ keeps
    /// an ID recorded at UI/button but clears one at fx/hit. Unlike editor_validate, it never looks
    /// up a replacement ID.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public void editor_validate_directory(string path, UnityEngine.Object context_object = null) {
        if (string.IsNullOrEmpty(path)) {
            return;
        }
        path = path.Trim().Replace(" ", string.Empty);

        if (m_id == 0) {
            return;
        }

        // Check if path exists.
        string resource_path = ResourceRecords.Instance.get_path(this.m_id);
        if (string.IsNullOrEmpty(resource_path)) {
            m_id = 0;
            return;
        }
        if (!resource_path.ToLower().StartsWith(path.ToLower())) {
            m_id = 0;
            return;
        }
    }

    /// <summary>
    /// Runs only in edit mode and for a valid ID. It loads the referenced prefab with
    /// Resources.Load and, if the prefab's root has a T component, invokes that component's public
    /// parameterless editor_validate by reflection on its runtime type. Any missing step returns
    /// silently.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public void editor_validate_component<T>(UnityEngine.Object context_object = null) where T : UnityEngine.Component {
        if (Application.isPlaying) {
            return;
        }
        if (!IsValid) {
            return;
        }

        string path = ResourceRecords.Instance.get_path(this.m_id);
        if (string.IsNullOrEmpty(path)) {
            return;
        }
        var game_object = Resources.Load(path) as GameObject;
        if (game_object == null) {
            return;
        }
        var component = game_object.GetComponent<T>();
        if (component == null) {
            return;
        }
        var method_info = component.GetType().GetMethod("editor_validate", Type.EmptyTypes);
        if (method_info != null) {
            method_info.Invoke(component, null);
        }
    }




    /// <summary>
    /// Two null references are equal and a null compared with a non-null is not. Otherwise equal
    /// IDs make equal values whatever their PreloadCount. ReferenceEquals keeps the null checks
    /// from recursing into this operator.
    /// </summary>
    public static bool operator ==(ResourceID left_side, ResourceID right_side) {
        if (ReferenceEquals(left_side, null)) {
            return ReferenceEquals(right_side, null);
        }
        if (ReferenceEquals(right_side, null)) {
            return ReferenceEquals(left_side, null);
        }
        return left_side.ID == right_side.ID;
    }

    public static bool operator !=(ResourceID left_side, ResourceID right_side) {
        return !(left_side == right_side);
    }
}

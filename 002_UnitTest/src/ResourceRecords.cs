/*
 * ScriptableObject asset loaded from Resources that maps resource IDs to paths and back. The
 * serialized m_resources list is the source. In play mode, init copies it into two dictionaries on
 * the first access to Instance and lookups use those. In edit mode, lookups scan the list instead.
 * get_path and get_resource_id are the queries that ResourceID and ResourceManager rely on.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;



public class ResourceRecords : ScriptableObject {
    /// <summary>
    /// Both dictionaries are filled only by init, which runs only in play mode.
    /// </summary>
    private Dictionary<string, int> m_path_dictionary = new Dictionary<string, int>();
    private Dictionary<int, string> m_resource_dictionary = new Dictionary<int, string>();
    private const string ASSET_FILE_NAME = "ResourceRecords";

    [SerializeField]
    private List<ResourceMetaData> m_resources;





    private static ResourceRecords s_instance = null;
    /// <summary>
    /// Loads the asset named ASSET_FILE_NAME on first use. If it is missing, an error is logged and
    /// null is returned, and the load is tried again on the next access.
    /// </summary>
    public static ResourceRecords Instance {
        get {
            if (s_instance == null) {
                s_instance = Resources.Load(ASSET_FILE_NAME) as ResourceRecords;
                if (s_instance == null) {
                    Debug.LogError("ResourceRecords.asset does not exists!");
                } else {
                    if (Application.isPlaying) {
                        s_instance.init();
                    }
                }
            }
            return s_instance;
        }
    }



    public string get_path(ResourceID resource_id) {
        if (resource_id == null || !resource_id.IsValid) {
            return null;
        }
        return get_path(resource_id.ID);
    }

    /// <summary>
    /// Id 0 always yields null. In play mode the lookup uses the dictionary; in edit mode it is a
    /// linear search that returns the first matching entry.
    /// </summary>
    public string get_path(int id) {
        if (id == 0) {
            return null;
        }
        if (Application.isPlaying) {
            string ret = null;
            if (m_resource_dictionary.TryGetValue(id, out ret)) {
                return ret;
            }
        } else {
             var resource = m_resources.FirstOrDefault(r => r.ID == id);
             if (resource != null) {
                 return resource.Path;
             }
        }
        return null;
    }

    /// <summary>
    /// Paths must match exactly, including case. Each hit returns a new ResourceID with
    /// PreloadCount 0, and a miss returns null.
    /// </summary>
    public ResourceID get_resource_id(string path) {
        if (Application.isPlaying) {
            int ret = 0;
            if (m_path_dictionary.TryGetValue(path, out ret)) {
                return new ResourceID(ret);
            }
        } else {
            var resource = m_resources.FirstOrDefault(r => r.Path == path);
            if (resource != null) {
                return new ResourceID(resource.ID);
            }
        }
        return null;
    }

    /// <summary>
    /// When an ID or a path appears more than once, the later entry overwrites the earlier one in
    /// that dictionary.
    /// </summary>
    private void init() {

        int count = m_resources.Count;
        for (int i = 0; i < count; ++i) {
            var metadata = m_resources[i];
            m_resource_dictionary[metadata.ID] = metadata.Path;
            m_path_dictionary[metadata.Path] = metadata.ID;
        }
    }


    /// <summary>
    /// One serialized record: path, file extension and ID. The ID can be set only through the
    /// constructor.
    /// </summary>
    [System.Serializable]
    private class ResourceMetaData {
        [SerializeField] private string m_path;
        [SerializeField] private string m_file_extension;
        [SerializeField] private int m_id;



        public ResourceMetaData(int id, string path, string file_extension) {
            ID = id;
            Path = path;
            FileExtension = file_extension;
        }



        public string Path {
            get { return m_path; }
            set { m_path = value; }
        }
        public string FileExtension {
            get { return m_file_extension; }
            set { m_file_extension = value; }
        }
        public int ID {
            get { return m_id; }
            private set { m_id = value; }
        }
    }
}

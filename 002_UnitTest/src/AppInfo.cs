using UnityEngine;

/// <summary>
/// Version and build revision of the app, read from the AppInfo data asset.
/// </summary>
public class AppInfo : ScriptableObject
{
	private const string ASSET_FILE_NAME = "AppInfo";

	[SerializeField] private float m_version;
	[SerializeField] private string m_revision;

	private static AppInfo s_instance = null;

	public static AppInfo Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = Resources.Load(ASSET_FILE_NAME) as AppInfo;
			}
			return s_instance;
		}
	}

	public float Version { get { return m_version; } }

	/// <summary>
	/// The revision as a number, 0 when it is not one.
	/// </summary>
	public int Revision
	{
		get
		{
			int revision;
			return int.TryParse(m_revision, out revision) ? revision : 0;
		}
	}

	public string RevisionString { get { return m_revision; } }
}

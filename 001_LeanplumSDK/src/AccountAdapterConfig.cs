using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

// config for account adapter
using XUnityEngine = UnityEngine;

/// <summary>
/// Asset listing the social account adapters; it must be in Resources under ASSET_FILE_NAME to
/// load.
/// </summary>
public class AccountAdapterConfig : ScriptableObject
{
	// properties that are needed to find the resource file
	public const string ASSET_FILE_NAME = "SocialAccountAdapterConfig";
	public const string ASSET_FILE_PATH = "Assets/Resources/SocialAccountAdapterConfig.asset";

	// the list of social network adapters
	[SerializeField] private List<AccountAdapterBase>   m_account_adapters = new List<AccountAdapterBase>();

	// member variables
	static AccountAdapterConfig s_instance = null;
	public  static AccountAdapterConfig Instance
	{
		get
		{
			if(s_instance == null)
			{
				// Returns null if the asset is missing, so AccountAdapters then throws.
				s_instance = XUnityEngine.Resources.Load(ASSET_FILE_NAME) as AccountAdapterConfig;
			}
			return s_instance;
		}
	}
	/// <summary>
	/// A new read-only view of the serialized list on each call; edits to the list still show
	/// through it.
	/// </summary>
	public static ReadOnlyCollection<AccountAdapterBase> AccountAdapters { get { return new ReadOnlyCollection<AccountAdapterBase>(Instance.m_account_adapters); } }
}

/// <summary>
/// Tracks a per-system version number across sessions through SaveSystem. load compares the stored
/// version with the current SystemVersion and sets the change flags, and save writes the current
/// version back.
/// </summary>
public abstract class MonoBehaviourSingletonVersioned<T> : MonoBehaviourSingleton<T> where T : UnityEngine.MonoBehaviour
{
	public abstract int SystemVersion { get; }

	protected int SystemVersionPrevious { get; private set; }
	protected bool SystemVersionChanged { get; private set; }
	protected bool SystemVersioningIsNew { get; private set; }

	protected abstract string SystemSaveKey { get; }

	private string SystemVersionSaveKey
	{
		get
		{
			return SystemSaveKey + "SystemVersion";
		}
	}

	public virtual void load()
	{
		if (SaveSystem.has_key(SystemVersionSaveKey, SaveKeyType.Other))
		{
			SystemVersionPrevious = SaveSystem.get_int(SystemVersionSaveKey, SystemVersion);
			if (SystemVersionPrevious != SystemVersion)
			{
				SystemVersionChanged = true;
			}
		}
		else if (!Main.IsFirstSession)
		{
			SystemVersioningIsNew = true;
		}
	}

	public virtual void save()
	{
		SaveSystem.set_int(SystemVersionSaveKey, SystemVersion);
	}

}

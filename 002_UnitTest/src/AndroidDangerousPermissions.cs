/// <summary>
/// Android permissions that must be asked for at run time.
/// </summary>
public enum AndroidDangerousPermissions
{
	AccessCoarseLocation = 0,
	kPermissionWriteExternalStorage,
}

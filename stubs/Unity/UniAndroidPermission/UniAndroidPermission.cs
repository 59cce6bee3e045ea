// Stand-in for the UniAndroidPermission plug-in: a permission is granted unless the UNI_PERMISSION_DENY setting (comma-separated names) refuses it.
using System;

public enum AndroidPermission
{
	WRITE_EXTERNAL_STORAGE,
	READ_PHONE_STATE,
}

public static class UniAndroidPermission
{
	public static bool IsPermitted(AndroidPermission permission)
	{
		string deny = Environment.GetEnvironmentVariable("UNI_PERMISSION_DENY") ?? "";
		foreach (string s in deny.Split(','))
			if (s.Trim() == permission.ToString()) return false;
		return true;
	}
}

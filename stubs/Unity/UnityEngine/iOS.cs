// Stand-in for UnityEngine.iOS: imported only under UNITY_IPHONE; one placeholder type makes the namespace exist.
namespace UnityEngine.iOS
{
	public static class Device { }
}

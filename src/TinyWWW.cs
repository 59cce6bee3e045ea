using System;
using System.Collections;
using System.Text;
using UnityEngine;

namespace Coroutines
{
	/// <summary>
	/// One GET (http:// or file://) yielded from a coroutine; the callback gets a status (0 done, 1 timed out, 2 failed)
	/// and the body. The reply is waited for frame by frame, so the callback runs on the frame loop.
	/// </summary>
	public static class TinyWWW
	{
		public static IEnumerator getText(string url, int timeout, Action<int, string> callback)
		{
			return get(url, timeout, true, (status, bytes) => callback(status, bytes == null ? null : Encoding.UTF8.GetString(bytes)));
		}

		public static IEnumerator getBytes(string url, int timeout, Action<int, byte[]> callback)
		{
			return get(url, timeout, true, callback);
		}

		/// <summary>
		/// With checkTime false the download is given as long as it takes; with it true the time also counts toward
		/// DataLoader's slow-download check, which offers the quality choice.
		/// </summary>
		public static IEnumerator getBytes(string url, int timeout, bool checkTime, Action<int, byte[]> callback)
		{
			return get(url, timeout, checkTime, callback, checkTime);
		}

		static IEnumerator get(string url, int timeout, bool checkTime, Action<int, byte[]> callback, bool downCheck = false)
		{
			WWW www = new WWW(url);
			float until = Time.realtimeSinceStartup + timeout;
			while (!www.isDone)
			{
				if (checkTime && Time.realtimeSinceStartup > until)
				{
					callback(1, null);
					yield break;
				}
				if (downCheck && (DataLoader.m_DownloadTime += Time.deltaTime) > DataLoader.m_DownCheckTime && !DataLoader.m_IsOpenDownCheck)
				{
					DataLoader.m_IsOpenDownCheck = true;
					Singleton<PopupManager>.instance.Open<PopupQualityselect>();
				}
				yield return null;
			}
			if (string.IsNullOrEmpty(www.error))
				callback(0, www.bytes);
			else
				callback(2, null);
		}
	}
}

/*
 * Keeps one shared registry that maps asset bundle file names to loaded AssetBundle objects, and
 * loads bundles from Application.persistentDataPath either synchronously or through coroutines run
 * on the PopupManager singleton. ReadAssetBundle must run first: it registers each bundle name
 * from the server file list with a null value, and only registered names can be loaded later. A
 * null value means registered but not yet loaded, and a load call replaces it with the bundle so
 * later requests reuse it. Unload calls release bundle contents but leave the names registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AssetBundleData
{
	private static AssetBundleData _instance;

	public static AssetBundleData instance
	{
		get
		{
			// Created on first access without locking, so every caller shares this one object and
			// its dictionary.
			if(_instance == null)
			{
				_instance = new AssetBundleData();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Set only when a ReadAssetBundle run ends without an exception; once true, later
	/// ReadAssetBundle calls return at once, so the registry is filled only once.
	/// </summary>
	public bool isLoaded = false;
	/// <summary>
	/// Key is the bundle path relative to persistentDataPath, as AddAssetBundle derives it; a null
	/// value means registered but not loaded yet.
	/// </summary>
	public Dictionary<string, AssetBundle> dic_AssetBundle = new Dictionary<string, AssetBundle>();

	/// <summary>
	/// 에셋번들을 비동기 방식으로 로드합니다. 
	/// MasterData의 Application.persistentDataPath에 존재하는 에셋번들을 로드하도록합니다.
	/// 완료후에는 리턴받는 AssetBundle Request객체를 통해 에셋번들 정보를 얻을수 있습니다.
	/// </summary>
	/// <param name = "bundleName">
	/// 불러오고자하는 에셋번들의 파일 명
	/// 에셋번들 파일명에는 확장자가 포함되어 있습니다. (ex : common.cab)
	/// </param>
	/// <returns>
	/// 비동기 방식(Coroutine)으로 로드되는 에셋번들 Request 객체
	/// </returns>
	public AssetBundleCreateRequest loadAssetBundleAsync(string bundleName, out AssetBundle ab)
	{
		AssetBundleCreateRequest request = null;
		ab = null;

		// An unregistered name returns a null request and leaves ab null, which callers read as
		// failure.
		if(!dic_AssetBundle.ContainsKey(bundleName))
			return request;

		ab = dic_AssetBundle[bundleName];
		// Already loaded: ab holds the cached bundle and no request is made, so callers must test
		// ab before the request.
		if(ab != null)
			return null;
			
		// Registered but unloaded: starts the file read, but the result is not stored here, so the
		// coroutine that waits on the request must cache it.
		request = AssetBundle.LoadFromFileAsync(Application.persistentDataPath + "/" + bundleName);

		return request;
	}

	/// <summary>
	/// 에셋을 비동기 방식으로 로드합니다. 
	/// MasterData의 Application.persistentDataPath에 존재하는 에셋번들을 로드한후 목표 에셋을 로드하도록합니다.
	/// 로드 완료후에는 Action인 onLoadComplete를 통해 로드된 Object를 얻을 수 있습니다. 
	/// 로드에 실패했을시에는 onLoadError가 호출됩니다. 
	/// </summary>
	/// <param name = "bundleName">
	/// 불러올 오브젝트가 포함된 에셋번들의 이름
	/// </param>
	/// <param name = "assetName">
	/// 불러오고자하는 에셋의 이름
	/// 에셋 파일명에 확장자는 포함하지 않습니다. (ex : commonscript)
	/// </param>
	public void loadAssetAsync(string bundleName, string assetName, Action<UnityEngine.Object> onLoadComplete, Action onLoadError)
	{
		AssetBundle ab = null;
		// Three outcomes decide the path: a cached bundle, no request at all (unregistered name),
		// or a pending bundle request.
		AssetBundleCreateRequest abcr = loadAssetBundleAsync(bundleName, out ab);

		AssetBundleRequest abr = null;
        if(ab != null) // already loaded. apply directly.
        {
			abr = ab.LoadAssetAsync(assetName);
			Singleton<PopupManager>.instance.StartCoroutine(waitAssetLoad(abr, onLoadComplete, onLoadError));
        }
        else if(abcr == null)
        {
			if(onLoadError != null)
				onLoadError();
        }
        else // bundle file first. load and apply asset.
			Singleton<PopupManager>.instance.StartCoroutine(waitABLoad(bundleName, assetName, abcr, onLoadComplete, onLoadError));
	}

	/// <summary>
	/// Same three outcomes as loadAssetAsync, but the callback receives the AssetBundle itself
	/// rather than an asset taken from it.
	/// </summary>
	public void loadAssetBundleAsync(string bundleName, Action<UnityEngine.Object> onLoadComplete, Action onLoadError)
	{
		AssetBundle ab = null;
		AssetBundleCreateRequest abcr = loadAssetBundleAsync(bundleName, out ab);

		if(abcr == null && ab == null)
		{
			if(onLoadError != null)
				onLoadError();
		}

        if(ab != null) // already loaded. apply directly.
        {
			if(onLoadComplete != null)
				onLoadComplete(ab);
        }
        else if(abcr != null) // bundle file first. load and apply asset.
			Singleton<PopupManager>.instance.StartCoroutine(waitOnlyABLoad(bundleName, abcr, onLoadComplete, onLoadError));
	}

	IEnumerator waitOnlyABLoad(string bundleName, AssetBundleCreateRequest abcr, Action<UnityEngine.Object> onLoadComplete, Action onLoadError)
	{
		yield return abcr;

		if(!abcr.isDone)
		{
			if(onLoadError != null)
				onLoadError();
		}

		// Caching here sends the next request for this name down the already-loaded path instead
		// of reading the file again.
		dic_AssetBundle[bundleName] = abcr.assetBundle;
		onLoadComplete(abcr.assetBundle);
	}

	IEnumerator waitABLoad(string bundleName, string assetName, AssetBundleCreateRequest abcr, Action<UnityEngine.Object> onLoadComplete, Action onLoadError)
	{
		// Yielding the request suspends the coroutine until the bundle read finishes.
		yield return abcr;

		if(!abcr.isDone)
		{
			if(onLoadError != null)
				onLoadError();

			yield break;
		}

		// The bundle is cached before its asset is loaded, so calls made after this point reuse
		// it.
		dic_AssetBundle[bundleName] = abcr.assetBundle;
		AssetBundleRequest abr = abcr.assetBundle.LoadAssetAsync(assetName);

		yield return abr;

		if(!abr.isDone)
		{
			if(onLoadError != null)
				onLoadError();
		}
		onLoadComplete(abr.asset);
	}

	IEnumerator waitAssetLoad(AssetBundleRequest abr, Action<UnityEngine.Object> onLoadComplete, Action onLoadError)
	{
		yield return abr;

		if(!abr.isDone)
		{
			if(onLoadError != null)
				onLoadError();

			yield break;
		}
		else
		{
			if(onLoadComplete != null)
				onLoadComplete(abr.asset);
		}
	}


	/// <summary>
	/// 에셋번들을 동기 방식으로 로드합니다. 
	/// MasterData의 Application.persistentDataPath에 존재하는 에셋번들을 로드하도록합니다.
	/// </summary>
	/// <returns>
	/// 로드된 AssetBundle
	/// </returns>
	/// <param name = "bundleName">
	/// 불러오고자하는 에셋번들의 파일 명
	/// 에셋번들 파일명에는 확장자가 포함되어 있습니다. (ex : common.cab)
	/// </param>

	public AssetBundle loadAssetBundle(string bundleName)
	{
		if(!dic_AssetBundle.ContainsKey(bundleName))
		{
			return null;
		}

		AssetBundle ab = dic_AssetBundle[bundleName];

		if(ab == null)
		{
			// Registered but unloaded: reads the file synchronously, blocking until it is done.
			ab = AssetBundle.LoadFromFile(Application.persistentDataPath + "/" + bundleName);
		}

		if(ab == null)
		{
			Debug.LogError("asset bundle not exist. ab name : " + bundleName);
			return null;
		}

		// Stores the bundle so later calls return it directly; for a cached bundle this writes
		// back the same value.
		dic_AssetBundle[bundleName] = ab;
		
		return ab;
	}

	/// <summary>
	/// 에셋을 동기 방식으로 로드합니다. 
	/// MasterData의 Application.persistentDataPath에 존재하는 에셋번들을 로드한후 목표 에셋을 로드하도록합니다.
	/// </summary>
	/// <returns>
	/// 로드된 에셋
	/// </returns>
	/// <param name = "bundleName">
	/// 불러올 오브젝트가 포함된 에셋번들의 이름
	/// </param>
	/// <param name = "assetName">
	/// 불러오고자하는 에셋의 이름
	/// 에셋 파일명에 확장자는 포함하지 않습니다. (ex : commonscript)
	/// </param>
	public T loadAsset<T>(string bundleName, string assetName) where T : UnityEngine.Object
	{
		AssetBundle ab = loadAssetBundle(bundleName);

		if(ab == null)
		{
			return null;
		}

		// When the bundle is missing or cannot be read, null has already been returned above, with
		// the error logged by loadAssetBundle.
		return ab.LoadAsset<T>(assetName);
	}

	#region optional code
	public void loadDataFromAssetBundle(Dictionary<string, AssetBundle> assetbundle)
	{
		if(isLoaded)
		{
			return;
		}
	}
	#endregion
	public void ReadAssetBundle(ServerFileList serverFileList)
	{
		if(isLoaded)
		{
			return;
		}

		try
		{
			if (serverFileList != null)
			{
				// Registers .cab files always, .ab only without b_HighFlag and .hab only with it;
				// other names, such as .db files, are skipped. Example: with b_HighFlag true,
				// x.cab and x.hab are registered and x.ab is not.
				for(int i = 0; i < serverFileList.files.Length; i++)
				{
					string basename = serverFileList.files[i].basename;
					if(basename.EndsWith(".cab"))
					{
						AddAssetBundle(serverFileList.files[i]);
					}
					else if (basename.EndsWith(".ab") && !BTBuildHelper.b_HighFlag)
					{
						AddAssetBundle(serverFileList.files[i]);
					}
					else if (basename.EndsWith(".hab") && BTBuildHelper.b_HighFlag)
					{
						AddAssetBundle(serverFileList.files[i]);
					}
				}
			}
		}
		catch(Exception ex)
		{
			// MoveNext runs the coroutine only up to its first yield; with callGC false it unloads
			// every loaded bundle and ends. isLoaded stays false, so a later call can run the
			// registration again.
			destroyAssetBundle(false).MoveNext();

			Debug.LogError("master data loading error");
			throw ex;
		}
		
		isLoaded = true;

		SetQualitySelectType.SetQualityPreLoadObject();
	}

	public void AddAssetBundle(ServerFileList.ServerFile _svFile)
	{
		// The key is origin minus its first 14 characters, the same derivation DataLoader uses for
		// the save path and PlayerPrefs key, so keys line up with files on disk.
		string name = _svFile.origin.Remove(0, 14);
		// Duplicate names are ignored, and an existing entry keeps any bundle already loaded.
		if (!dic_AssetBundle.ContainsKey(name))
		{
			dic_AssetBundle.Add(name, null);
		}
	}



	/// <summary>
	/// 에셋번들의 로드를 해제합니다.
	/// </summary>
	/// <param name = "bundleName">
	/// 해제하고자 하는 에셋번들의 파일명
	/// 에셋번들 파일명에는 확장자가 포함되어 있습니다. (ex : common.cab)
	/// </param>
	public void unloadAssetBundle(string bundleName)
	{
		if (dic_AssetBundle.ContainsKey(bundleName) && dic_AssetBundle[bundleName] != null)
		{
			// Unload(true) also destroys assets already loaded from the bundle; a garbage
			// collection and an unused-asset sweep follow.
			dic_AssetBundle[bundleName].Unload(true);
			GC.Collect();
			Resources.UnloadUnusedAssets();
		}
	}

	/// <summary>
	/// 전체 에셋번들의 로드를 해제합니다
	/// </summary>
	public IEnumerator destroyAssetBundle(bool callGC = false)
	{
		if (dic_AssetBundle == null)
		{
			yield break;
		}

		foreach (KeyValuePair<string, AssetBundle> bundle in dic_AssetBundle)
		{
			// Bundles whose key starts with sound/common/ stay loaded.
			if(bundle.Key.StartsWith("sound/common/"))
				continue;
			if(bundle.Value != null)
			{
				bundle.Value.Unload(true);
			}
		}
		// The collection and sweep run only when asked, and the sweep is awaited only if the
		// caller drives this coroutine to its end.
		if(callGC == true)
		{
			GC.Collect();
			yield return Resources.UnloadUnusedAssets();
		}
	}
}

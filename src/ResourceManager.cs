/*
 * Loads game assets either from Unity Resources folders or from asset bundles held in
 * AssetBundleData, and the BTBuildHelper flags decide which source is used. Bundle names are built
 * from a folder name, an optional per-asset file and an extension (.hab when the high flag is set,
 * .ab otherwise). They are then lowercased so they match the keys of dic_AssetBundle. Synchronous
 * loads return the asset directly, LoadAsyncAB and LoadAsyncABAll report through callbacks, and
 * LoadAllAsync is a coroutine whose result is read afterwards with GetReturnedAssets. Instantiate
 * wraps object creation with a recursive quality pass.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class ResourceManager : Singleton<ResourceManager>
{
	#region Variables
	public bool b_UsingLocalDownload;
	public string URL = string.Empty;
	/// <summary>
	/// Result slot for LoadAllAsync. Each run of that coroutine overwrites it, and it is typed as
	/// object so GetReturnedAssets can cast it to the caller's element type.
	/// </summary>
	object returnedAssets;
	#endregion

	#region Text
	/// <summary>
	/// Line separators for name files. "\r\n" is listed first so String.Split treats a CRLF as one
	/// break rather than two.
	/// </summary>
	string[] sap = { "\r\n", "\n", "\r" };
	/// <summary>
	/// Set to false while a LoadAsyncABAll batch is outstanding, and back to true once every bundle
	/// in the batch has answered with either success or error.
	/// </summary>
	public bool loadAsyncComplete = true;
	#endregion

	#region Unity Method
	protected override void Awake()
	{
		base.Awake();
	}
	#endregion

	#region Name File Method
	void MakeNameFile(string path, List<string> nameList)
	{
	}

	void LoadNameFile(string path, List<string> nameList)
	{
		// A list that already holds names counts as loaded, so repeated calls do not append
		// duplicates.
		if (nameList.Count > 0)
		{
			return;
		}

		StartCoroutine(LoadNameFileAsync(path, nameList));
	}

	IEnumerator LoadNameFileAsync(string path, List<string> nameList)
	{
		// Slashes are stripped to form the Resources name, so "sound/common/fx" becomes
		// "soundcommonfx".
		string bundleName = path.Replace("/", "");

		ResourceRequest request = Resources.LoadAsync(bundleName, typeof(TextAsset));
		yield return request;
		TextAsset asset = request.asset as TextAsset;

		string rawdata = asset.ToString(); // 파일에 있는 텍스트를 Stirng으로 전부 가져옴

		string[] names = rawdata.Split(sap, StringSplitOptions.None);

		foreach (string name in names)
		{
			// Blank lines and a trailing newline produce empty entries, which are skipped here.
			if (name.Length > 0)
			{
				nameList.Add(name);
			}
		}
	}
	#endregion

	#region Instantiate
	public GameObject Instantiate(GameObject _prefab, Transform _transform = null, bool b_WorldPositionStays = false, bool b_IgnoreSetQuality = false)
	{
		GameObject result = UnityEngine.Object.Instantiate(_prefab, _transform, b_WorldPositionStays) as GameObject;

		// The quality pass walks the whole new hierarchy unless the caller opts out.
		if (!b_IgnoreSetQuality)
		{
			SetQualitySelectType.setQualityRecursive(result.transform);
		}

		return result;
	}

	public T LoadOnlyHighAsset<T>(string bundleName, string assetName, bool piece) where T : UnityEngine.Object
	{
		T result = null;
		// Resources is used when assets are local or the high flag is off. Unlike Load, this path
		// has no "AssetBundle/" prefix, always uses the .hab extension and never retries with .ab.
		if (BTBuildHelper.b_UsingLocalAsset || !BTBuildHelper.b_HighFlag)
		{
			string[] strArray = {
				bundleName,
				"/",
				assetName
			};
			string resourcePath = UIManager.instance.StringArrayAdder(strArray);
			result = Resources.Load<T>(resourcePath);
		}
		else
		{
			string assetBundleExtension = ".hab";
			if (piece)
			{
				// Example: bundle "UI/Icons" with asset "Gem" gives "ui/icons/gem.hab" when piece
				// is true and "ui/icons.hab" otherwise, after lowercasing.
				bundleName = string.Format("{0}/{1}{2}", bundleName, assetName, assetBundleExtension);
			}
			else
			{
				bundleName = string.Format("{0}{1}", bundleName, assetBundleExtension);
			}
			bundleName = bundleName.ToLower();

			AssetBundle bundle = AssetBundleData.instance.loadAssetBundle(bundleName);
			if (bundle == null)
			{
				return null;
			}

			// UIAtlas is a component, so the prefab GameObject is loaded and the component is
			// taken from it.
			if (typeof(T) == typeof(UIAtlas))
			{
				GameObject gameobject = bundle.LoadAsset<GameObject>(assetName);
				result = gameobject.GetComponent<T>();
			}
			else
			{
				result = (T)bundle.LoadAsset(assetName);
			}

			if (result == null)
			{
				// The fallback Resources path reuses the lowercased bundle name, extension
				// included, for example "ui/icons.hab/Gem".
				string[] strArray = {
				bundleName,
				"/",
				assetName
			};
				string resourcePath = UIManager.instance.StringArrayAdder(strArray);
				result = Resources.Load<T>(resourcePath);
			}
		}

		if (result == null)
		{
			if (BTBuildHelper.b_UsingLocalAsset)
			{
				return null;
			}
			else
			{
				return null;
			}
		}

		return result;
	}

	public void LoadAsyncAB(string bundleName, string assetName, bool piece, System.Action<UnityEngine.Object> onLoadComplete, System.Action onLoadError = null)
	{
		// Builds the bundle name the same way as Load and leaves the actual load and the callbacks
		// to AssetBundleData.
		string assetBundleExtension = BTBuildHelper.b_HighFlag ? ".hab" : ".ab";
		if (piece)
		{
			bundleName = string.Format("{0}/{1}{2}", bundleName, assetName, assetBundleExtension);
		}
		else
		{
			bundleName = string.Format("{0}{1}", bundleName, assetBundleExtension);
		}
		bundleName = bundleName.ToLower();

		AssetBundleData.instance.loadAssetAsync(bundleName, assetName, onLoadComplete, onLoadError);
	}

	public List<string> getAssetBundleList(string folderName)
	{
		List<string> ab_List = new List<string>();

		foreach (var item in AssetBundleData.instance.dic_AssetBundle)
		{
			// This is a prefix match on dictionary keys, so "sound/fx" also matches keys such as
			// "sound/fxextra/a.ab".
			if (item.Key.StartsWith(folderName))
			{
				ab_List.Add(item.Key);
			}
		}

		return ab_List;
	}

	public void LoadAsyncABAll(string bundleName, System.Action<UnityEngine.Object> onLoadComplete, System.Action onLoadError)
	{
		bundleName = bundleName.ToLower();
		List<string> ab_List = getAssetBundleList(bundleName);
		int assetCount = ab_List.Count;
		int loadCount = 0;

		loadAsyncComplete = false;
		// With no matching bundles no callback will ever fire, so the flag is restored at once.
		if (ab_List.Count == 0)
		{
			loadAsyncComplete = true;
		}
		foreach (var item in ab_List)
		{
			// The asset name is the file name without its extension. For "sound/fx/click.ab" this
			// gives start 9, dot 14 and "click". A key must contain a dot after its last slash,
			// otherwise the length is negative and Substring throws.
			int startIndex = item.LastIndexOf('/') + 1;
			int length = item.LastIndexOf('.');
			string assetName = item.Substring(startIndex, length - startIndex);

			AssetBundleData.instance.loadAssetAsync(item, assetName, (UnityEngine.Object asset) =>
			{
				// Every callback captures the same counter, and both success and error count
				// toward the total, so a failed bundle still lets the batch finish.
				loadCount++;
				if (loadCount == assetCount)
				{
					loadAsyncComplete = true;
				}
				if (onLoadComplete != null)
				{
					onLoadComplete(asset);
				}
			}, () =>
			{
				loadCount++;
				if (loadCount == assetCount)
				{
					loadAsyncComplete = true;
				}
				if (onLoadError != null)
				{
					onLoadError();
				}
			});
		}
	}

	public T Load<T>(string bundleName, string assetName, bool piece = false) where T : UnityEngine.Object
	{
		T result = null;
		if (BTBuildHelper.b_UsingLocalAsset)
		{
			// Local mode reads "AssetBundle/<bundle>/<asset>" from Resources without lowercasing
			// either part.
			string[] strArray = {
				"AssetBundle/",
				bundleName,
				"/",
				assetName
			};
			string resourcePath = UIManager.instance.StringArrayAdder(strArray);
			result = Resources.Load<T>(resourcePath);
		}
		else
		{
			string assetBundleExtension = BTBuildHelper.b_HighFlag ? ".hab" : ".ab";
			if (piece)
			{
				bundleName = string.Format("{0}/{1}{2}", bundleName, assetName, assetBundleExtension);
			}
			else
			{
				bundleName = string.Format("{0}{1}", bundleName, assetBundleExtension);
			}
			bundleName = bundleName.ToLower();

			AssetBundle bundle = AssetBundleData.instance.loadAssetBundle(bundleName);
			if (bundle == null)
			{
				// When the high-quality bundle is missing, the same name is tried with .ab before
				// giving up.
				if (BTBuildHelper.b_HighFlag)
				{
					bundleName = bundleName.Replace(".hab", ".ab");
					bundle = AssetBundleData.instance.loadAssetBundle(bundleName);
					if (bundle == null)
					{
						return null;
					}
				}
				else
				{
					return null;
				}
			}

			if (typeof(T) == typeof(UIAtlas))
			{
				GameObject gameobject = bundle.LoadAsset<GameObject>(assetName);
				result = gameobject.GetComponent<T>();
			}
			else
			{
				result = (T)bundle.LoadAsset(assetName);
			}

			if (result == null)
			{
				// Example fallback path: "AssetBundle/ui/icons/gem.hab/Gem". Note that bundleName
				// already carries the lowercased name and extension.
				string[] strArray = {
				"AssetBundle/",
				bundleName,
				"/",
				assetName
				};
				string resourcePath = UIManager.instance.StringArrayAdder(strArray);
				result = Resources.Load<T>(resourcePath);
			}
		}

		if (result == null)
		{
			if (BTBuildHelper.b_UsingLocalAsset)
			{
				return null;
			}
			else
			{
				return null;
			}
		}

		return result;
	}

	public T[] LoadAll<T>(string bundleName) where T : UnityEngine.Object
	{
		// Lowercasing applies to both branches, including the Resources folder path.
		bundleName = bundleName.ToLower();

		T[] returnAssets = null;


		if (BTBuildHelper.b_UsingLocalAsset)
		{
			string resourcePath = UIManager.instance.StringAdder("AssetBundle/", bundleName);

			returnAssets = Resources.LoadAll<T>(resourcePath);

			if (returnAssets == null)
			{
				return null;
			}
		}
		else
		{
			List<string> ab_List = getAssetBundleList(bundleName);
			if (ab_List.Count == 0)
			{
				return null;
			}

			// The array gets one element per matching bundle, in dictionary enumeration order, and
			// each element is the asset named after its bundle file.
			returnAssets = new T[ab_List.Count];

			int index = 0;
			foreach (var item in ab_List)
			{
				int startIndex = item.LastIndexOf('/') + 1;
				int length = item.LastIndexOf('.');
				string assetName = item.Substring(startIndex, length - startIndex);

				returnAssets[index++] = AssetBundleData.instance.loadAsset<T>(item, assetName);
			}
		}

		return returnAssets;
	}

	public T[] GetReturnedAssets<T>()
	{
		// Returns null when no LoadAllAsync has finished yet or when T differs from the element
		// type that run used.
		return returnedAssets as T[];
	}

	public IEnumerator LoadAllAsync<T>(string bundleName) where T : UnityEngine.Object
	{
		T[] returnAssets = null;

		if (BTBuildHelper.b_UsingLocalAsset)
		{
			List<string> nameList = null;

			// Four fixed bundle names map to static name lists. Any other name, or a list that is
			// still empty, falls back to Resources.LoadAll.
			switch (bundleName)
			{
				case "sound/common/fx":
					nameList = commonFxsNames;
					break;

				case "sound/common/bgm":
					nameList = commonBgmNames;
					break;

				case "sound/ingame/fx":
					nameList = ingameFxsNames;
					break;

				case "sound/ingame/bgm":
					nameList = ingameBgmNames;
					break;
			}

			if (nameList != null && nameList.Count > 0)
			{
				string resourcePath = "AssetBundle/" + bundleName + "/";

				returnAssets = new T[nameList.Count];
				int i = 0;

				// Assets are requested one at a time, with at least one yield each. An asset that
				// is not a T leaves a null element.
				foreach (var resourceName in nameList)
				{
					ResourceRequest request = Resources.LoadAsync<T>(resourcePath + resourceName);
					yield return request;


					returnAssets[i++] = request.asset as T;
				}
			}
			else
			{
				string resourcePath = UIManager.instance.StringAdder("AssetBundle/", bundleName);

				returnAssets = Resources.LoadAll<T>(resourcePath);
			}
		}
		else
		{
			AssetBundleRequest request = null;

			if (AssetBundleData.instance.dic_AssetBundle.Count > 0)
			{
				// The key is bundleName plus ".ab", regardless of the high flag and without
				// lowercasing. A missing key makes the indexer throw, and an empty dictionary
				// leaves the result null.
				request = AssetBundleData.instance.dic_AssetBundle[UIManager.instance.StringAdder(bundleName, ".ab")].LoadAllAssetsAsync<T>();
				yield return request;

				returnAssets = Array.ConvertAll<UnityEngine.Object, T>(request.allAssets, asset => asset as T);
			}
		}

		returnedAssets = returnAssets;
	}

	private static List<string> commonFxsNames = new List<string>();
	private static List<string> commonBgmNames = new List<string>();

	private static List<string> ingameFxsNames = new List<string>();
	private static List<string> ingameBgmNames = new List<string>();

	public T GetAsset<T>(string bundleName, string assetName) where T : UnityEngine.Object
	{
		// bundleName here is the full dictionary key, extension included. An unknown key throws
		// KeyNotFoundException.
		T result = (T)AssetBundleData.instance.dic_AssetBundle[bundleName].LoadAsset(assetName);
		if (result == null)
		{
			return null;
		}
		return result;
	}

	public T[] GetAllAsset<T>(string bundleName) where T : UnityEngine.Object
	{
		T[] assets = AssetBundleData.instance.dic_AssetBundle[bundleName].LoadAllAssets<T>();
		if (assets == null)
		{
			return null;
		}
		return assets;
	}
	#endregion
}

/*
 * Swaps the atlases and bitmap fonts of NGUI widgets between high- and low-quality versions across
 * a scene hierarchy. SetQualityPreLoadObject walks each root of the active scene and then the
 * PopupManager's tree through setQualityRecursive. For each node, setQualityRecursive picks
 * SetHighQuality or SetLowQuality from BTBuildHelper.b_HighFlag. High quality reloads assets from
 * asset bundles through AssetBundleData, and low quality reloads same-named assets from Resources.
 * All of this is skipped when BTBuildHelper.b_UsingLocalAsset is set, and the static exceptList,
 * filled once by saveExcceptName, collects bundle names that findExcept can test.
 */
using UnityEngine;
using System.Collections.Generic;

public class SetQualitySelectType
{
	/// <summary>
	/// Null until saveExcceptName first runs in high-quality mode, and findExcept treats null as
	/// empty. clearExceptList empties it without resetting it to null, so saveExcceptName will not
	/// refill it afterwards.
	/// </summary>
	static List<string> exceptList = null;

	static public void SetQualityPreLoadObject()
	{
		if (BTBuildHelper.b_UsingLocalAsset)
			return;

		List<GameObject> rootObjs = new List<GameObject>();
		UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects(rootObjs);

		UnityEngine.SceneManagement.Scene sceneDont = UnityEngine.SceneManagement.SceneManager.GetSceneByName("DontDestroyOnLoad");

		foreach (GameObject rootObj in rootObjs)
		{
			setQualityRecursive(rootObj.transform);
		}

		setQualityRecursive(Singleton<PopupManager>.instance.transform);

		rootObjs.Clear();
	}


	/// <summary>
	/// Sets the flag on the UISprite of this node and of every descendant, depth first. Nodes
	/// without a UISprite are passed over, but their children are still visited.
	/// </summary>
	static public void forceHighQuality(Transform transform)
	{
		UISprite obj01 = transform.GetComponent<UISprite>();
		if (obj01 != null)
		{
			obj01.forceHighQuality = true;
		}

		foreach (Transform child in transform)
		{
			forceHighQuality(child);
		}
	}

	static public void forceLowQuality(Transform transform)
	{
		UISprite obj01 = transform.GetComponent<UISprite>();
		if (obj01 != null)
		{
			obj01.forceLowQuality = true;
		}

		foreach (Transform child in transform)
		{
			forceLowQuality(child);
		}
	}

	/// <summary>
	/// Converts this node before its children, so a parent is always converted first. The flags are
	/// read again at every node.
	/// </summary>
	static public void setQualityRecursive(Transform _transform)
	{
		if (BTBuildHelper.b_UsingLocalAsset)
			return;

		if (BTBuildHelper.b_HighFlag)
			SetHighQuality(_transform);
		else
			SetLowQuality(_transform);

		foreach (Transform child in _transform)
		{
			setQualityRecursive(child);
		}
	}

	static public bool findExcept(string name)
	{
		if (exceptList == null)
			return false;
		return exceptList.Contains(name);
	}

	static public void clearExceptList()
	{
		if (exceptList == null)
			return;
		exceptList.Clear();
	}

	/// <summary>
	/// Builds exceptList only on the first call made while b_HighFlag is true. Later calls, and any
	/// call in low-quality mode, return without walking the tree.
	/// </summary>
	static public void saveExcceptName(Transform _obj)
	{
		if (BTBuildHelper.b_HighFlag == false)
			return;

		if (exceptList != null)
			return;
		exceptList = new List<string>();
		findDontUnloadThings(_obj);
	}

	static public void findSprite(UISprite nguiSprite)
	{
		if (nguiSprite == null)
			return;

		if (nguiSprite.atlas == null)
			return;

		// For an atlas named Main this yields atlas/Main.hab, keeping the atlas name's case, and
		// duplicates are skipped. exceptList must already exist, as it does when this is reached
		// through saveExcceptName.
		string fullName = string.Format("{0}{1}{2}", "atlas/", nguiSprite.atlas.name, ".hab");
		if (exceptList.Contains(fullName) == false)
			exceptList.Add(fullName);
	}

	static public void findBTLabel(BTLabel label)
	{
		if (label == null)
			return;

		if (label.bitmapFont == null)
			return;

		string fullName = string.Format("{0}{1}{2}", "bitmapfont/", label.bitmapFont.name, ".hab");
		if (exceptList.Contains(fullName) == false)
			exceptList.Add(fullName);
	}

	static public void findDontUnloadThings(Transform _transform)
	{
		UISprite nguiSprite = _transform.GetComponent<UISprite>();
		UITexture nguiTexture = _transform.GetComponent<UITexture>();
		tk2dSprite tkSprite = _transform.GetComponent<tk2dSprite>();
		BTLabel label = _transform.GetComponent<BTLabel>();

		findSprite(nguiSprite);
		findBTLabel(label);

		foreach (Transform child in _transform)
		{
			findDontUnloadThings(child);
		}
	}

	static public bool checkValid(UISprite nguiSprite)
	{
		if (nguiSprite == null)
			return false;

		if (nguiSprite.atlas == null)
			return false;

		return true;
	}

	/// <summary>
	/// Replaces the atlas with the UIAtlas on the same-named GameObject inside the bundle whose
	/// name StringArrayAdder returns, lowercased. Each failed step returns early and leaves the
	/// current atlas in place.
	/// </summary>
	static public void processUISpriteHigh(UISprite nguiSprite)
	{
		if (checkValid(nguiSprite) == false)
			return;

		// 이미 받은 에셋번들이면 쓰고
		string strFuillName = Singleton<UIManager>.instance.StringArrayAdder("atlas/", nguiSprite.atlas.name, ".hab");
		strFuillName = strFuillName.ToLower();
		AssetBundle bundle = AssetBundleData.instance.loadAssetBundle(strFuillName);

		if (bundle == null)
			return;

		GameObject obj = AssetBundleData.instance.loadAsset<GameObject>(strFuillName, nguiSprite.atlas.name);

		if (obj == null)
			return;

		UIAtlas atlas = obj.GetComponent<UIAtlas>();

		if (atlas == null)
			return;

		nguiSprite.atlas = atlas;
	}

	static public void processBTLabelHigh(BTLabel label)
	{
		if (checkValid(label) == false)
			return;
		

		// 이미 받은 에셋번들이면 쓰고
		string strFuillName = Singleton<UIManager>.instance.StringArrayAdder("bitmapfont/", label.bitmapFont.name, ".hab");
		strFuillName = strFuillName.ToLower();
		AssetBundle bundle = AssetBundleData.instance.loadAssetBundle(strFuillName);

		if (bundle == null)
			return;

		// Unlike the sprite path, the font object is loaded straight from the returned AssetBundle
		// rather than through AssetBundleData.loadAsset.
		GameObject obj = bundle.LoadAsset<GameObject>(label.bitmapFont.name);

		if (obj == null)
			return;

		UIFont bitmapFont = obj.GetComponent<UIFont>();

		if (bitmapFont == null)
			return;

		label.bitmapFont = bitmapFont;
	}

	static public void processUITextureHigh(UITexture nguiTexture)
	{
		if (nguiTexture == null)
			return;
	}



	static public void SetHighQuality(Transform _transform)
	{
		UISprite nguiSprite = _transform.GetComponent<UISprite>();
		UITexture nguiTexture = _transform.GetComponent<UITexture>();
		tk2dSprite tkSprite = _transform.GetComponent<tk2dSprite>();
		BTLabel label = _transform.GetComponent<BTLabel>();

		processUISpriteHigh(nguiSprite);
		processBTLabelHigh(label);
		processUITextureHigh(nguiTexture);
	}


	static public void processUISpriteLow(UISprite nguiSprite)
	{
		if (nguiSprite == null)
			return;

		if (nguiSprite.atlas == null)
			return;

		// Looks for an atlas of the same name under Atlas/ in Resources. If none is found, the
		// sprite keeps its current atlas.
		UIAtlas objAtlas = Resources.Load<UIAtlas>(string.Format("Atlas/{0}", nguiSprite.atlas.name));

		if (objAtlas == null)
			return;

		nguiSprite.atlas = objAtlas;
	}

	static public bool checkValid(BTLabel label)
	{
		if (label == null)
			return false;

		if (label.bitmapFont == null)
			return false;

		return true;
	}

	static public void processBTLabelLow(BTLabel label)
	{
		if (checkValid(label) == false)
			return;

		// Takes the UIFont of the same-named prefab under Fonts/BitmapFont/ in Resources. A
		// missing prefab or component leaves the label unchanged.
		GameObject objFont = Resources.Load<GameObject>(string.Format("Fonts/BitmapFont/{0}", label.bitmapFont.name));

		if (objFont == null)
			return;

		UIFont bitmapFont = objFont.GetComponent<UIFont>();

		if (bitmapFont == null)
			return;

		label.bitmapFont = bitmapFont;
	}

	static public void processUITextureLow(UITexture nguiTexture)
	{
		if (nguiTexture == null)
			return;
	}

	static public void SetLowQuality(Transform _transform)
	{
		UISprite nguiSprite = _transform.GetComponent<UISprite>();
		UITexture nguiTexture = _transform.GetComponent<UITexture>();
		tk2dSprite tkSprite = _transform.GetComponent<tk2dSprite>();
		BTLabel label = _transform.GetComponent<BTLabel>();

		processUISpriteLow(nguiSprite);
		processBTLabelLow(label);
		processUITextureLow(nguiTexture);
	}

	static public void SetTK2dQuality(tk2dSprite _tkSprite)
	{
	}

	static public void SetNGUIAtlasQuality(UISprite _sprite)
	{
	}

	static public void SetNGUITexutreQuality(UITexture _texture)
	{
	}

	static public void SetHalfNGUIAtlas(UIAtlas _atlas)
	{
		if (_atlas == null)
			return;

		if (Shader.Find("Unlit/Transparent Colored Half") == null)
			return;
	}
}

/*
 * Static helpers shared across the game's Unity scenes: recursive walks over a transform tree that
 * set layers, particle sorting orders and UI panel depths; time formatting; spawning of
 * skeleton-animated characters; and lookups that turn item, reward and character codes into atlas
 * sprites and localized text. The character methods share one convention: the first four
 * characters of a code, taken by ParseCharacterType, pick scale factors, voice sounds and sprite
 * names. Text comes from MasterData string keys. Assets load through the ResourceManager singleton
 * or directly from Resources.
 */
using UnityEngine;
using System.Collections.Generic;

public class GOHelper
{
	// 레이어 설정
	public static void setLayerRecursive (GameObject obj, int layer)
	{
		setLayerRecursive (obj.transform, layer);
	}
	
	/// <summary>
	/// Visits this node and then every descendant depth first, since enumerating a Transform yields
	/// only its direct children.
	/// </summary>
	public static void setLayerRecursive (Transform trans, int layer)
	{
		trans.gameObject.layer = layer;
		foreach (Transform t in trans) {
			setLayerRecursive (t, layer);
		}
	}

	public static void destroyChildren(Transform parent)
	{
		// Destroy is deferred to the end of the frame, so until then the children would still be
		// counted under the parent.
		foreach (Transform t in parent) {
			Object.Destroy(t.gameObject);
		}
		// Detaching at once makes childCount zero for code that runs later in the same frame, such
		// as code that refills the parent.
		parent.DetachChildren ();
	}

	/// <summary>
	/// 재귀적으로 파티클의 Sorting Order를 설정함
	/// </summary>
	/// <param name="trans">Trans.</param>
	/// <param name="order">Order.</param>
	public static void setParticleSortOrderRecursive(Transform trans, int order)
	{
		// Nodes without a particle renderer are skipped, but their children are still visited.
		ParticleSystemRenderer p = trans.GetComponent<ParticleSystemRenderer> ();
		if (p != null) {
			p.sortingOrder = order;
		}

		foreach(Transform t in trans) {
			setParticleSortOrderRecursive(t, order);
		}
	}

	/// <summary>
	/// 재귀적으로 파티클의 Sorting Order를 더함
	/// </summary>
	/// <param name="trans">Trans.</param>
	/// <param name="order">Order.</param>
	public static void addParticleSortOrderRecursive(Transform trans, int order)
	{
		ParticleSystemRenderer p = trans.GetComponent<ParticleSystemRenderer> ();
		if (p != null) {
			// Adds to each renderer's current value, so the spacing between particle layers in the
			// tree is kept; e.g. orders 3 and 5 with order 10 become 13 and 15.
			p.sortingOrder += order;
		}
		
		foreach(Transform t in trans) {
			addParticleSortOrderRecursive(t, order);
		}
	}

	/// <summary>
	/// Recursives the set panel depth.
	/// </summary>
	/// <param name="obj">Object.</param>
	/// <param name="depth">Depth.</param>
	public static void setPanelDepthRecursive(Transform obj, int depth)
	{
		// Gives every panel in the subtree the same depth, unlike addPanelDepthRecursive, which
		// keeps their spacing.
		setPanelDepth (obj, depth);
		foreach(Transform t in obj) {
			setPanelDepthRecursive(t, depth);
		}
	}

	/// <summary>
	/// Sets the panel depth.
	/// </summary>
	/// <param name="obj">Object.</param>
	/// <param name="depth">Depth.</param>
	public static void setPanelDepth(Transform obj, int depth)
	{
		// Objects without a UIPanel are left untouched.
		UIPanel p = obj.GetComponent<UIPanel>();
		if (p != null) {
			p.depth = depth;
			// Depth and sorting order are kept equal on the panel.
			p.sortingOrder = depth;
		}
	}

	public static void addPanelDepthRecursive(Transform obj, int depth)
	{
		UIPanel p = obj.GetComponent<UIPanel>();
		if (p != null) {
			// Offsets both values by the same amount, so a panel whose depth equalled its sorting
			// order still has them equal.
			p.depth += depth;
			p.sortingOrder += depth;
		}
		foreach(Transform t in obj) {
			addPanelDepthRecursive(t, depth);
		}
	}
	
	public static void toggleActiveTwice(Transform obj)
	{
		toggleActiveTwice (obj.gameObject);
	}
	/// <summary>
	/// The state is read from activeSelf and restored with SetActive, which sets activeSelf.
	/// Under an inactive parent the object keeps its own state, so it shows again when the parent
	/// reactivates.
	/// </summary>
	public static void toggleActiveTwice(GameObject obj)
	{
		bool active = obj.activeSelf;
		// When the object is active in the hierarchy, the flip and restore make its components run
		// their disable and enable callbacks and leave the object in the same state.
		obj.SetActive (!active);
		obj.SetActive (active);
	}
    /// <summary>
    /// 현재의 UTC Unix Time을 리턴해준다
    /// </summary>
    /// <returns>The time.</returns>
    private static long epochTicks = new System.DateTime(1970, 1, 1).Ticks;
    public static long GetUnixTimeAtNow()
    {
        // DateTime ticks are 100 ns each, so there are 10,000,000 per second; the tick difference
        // from the 1970 epoch divided by that gives whole seconds, truncated toward zero.
        long ticks = (System.DateTime.UtcNow.Ticks - GOHelper.epochTicks) / 10000000L;
        return ticks;
    }

	/// <summary>
	/// Formats a count of seconds as its two largest units; e.g. 90000 gives "01d 01h", 3725 gives
	/// "01h 02m" and 45 gives "45s". Values below 60, including negative ones, take the seconds
	/// branch.
	/// </summary>
	public static string GetTimeString(int _remainTime, bool _comma = false)
	{
		int upper = 0;
		int lower = 0;

		string stringRemainTime = string.Empty;

		if (_remainTime >= 60 * 60 * 24) // 하루 이상 남은 경우
		{
			upper = _remainTime / (60 * 60 * 24);
			// This is the remainder after whole days, counted in whole hours; e.g. for 90000 it is
			// (90000 - 86400) / 3600 = 1.
			lower = (_remainTime - (upper * 60 * 60 * 24)) / (60 * 60);
			
			stringRemainTime = string.Format ("{0:00}d {1:00}h", upper, lower);
		}
		else if (_remainTime >= 60 * 60) //시간 남은 경우
		{
			upper = _remainTime / (60 * 60);
			lower = (_remainTime - (upper * 60 * 60)) / 60;
			
			stringRemainTime = string.Format ("{0:00}h {1:00}m", upper, lower);
		}
		else if (_remainTime >= 60) // 분만 남은 경우
		{
			upper = _remainTime / 60;
			lower = _remainTime % 60;
			
			stringRemainTime = string.Format ("{0:00}m {1:00}s", upper, lower);
		}
		else //초만 남은 경우
		{
			lower = _remainTime;
			
			// upper is still 0 here, so the format uses only argument 1.
			stringRemainTime = string.Format ("{1:00}s", upper, lower);
		}

		if (_comma) {
			// With _comma the unit letters are dropped and the same pair is shown as
			// "upper:lower", e.g. 3725 becomes "01:02", so what the two numbers measure depends on
			// which branch ran.
			stringRemainTime = string.Format("{0:00}:{1:00}", upper, lower);
		}

		return stringRemainTime;
	}

	//==========================================================================
	// CHARACTER
	//==========================================================================

	public static Spine.Unity.SkeletonAnimation InstantiateCharacter (
		string character, Transform parent, Vector3 localPos, Vector3 localScale,
		int sortingOrder, Spine.AnimationState.TrackEntryDelegate animCompleteDel = null) {
		// A null or empty code uses the default character code, which is also the fallback when
		// loading fails below.
		if(string.IsNullOrEmpty(character)) {
			character = "C_CH01_001";
		}

		string charType = ParseCharacterType(character);

		// 림의 경우
		if(charType == "C_RJ") {
			// Scale is adjusted by type here, so callers pass the base scale; e.g. (1,1,1) for a
			// "C_RJ" code becomes (0.85,0.85,0.85).
			localScale *= 0.85f;
		}else if(charType == "C_SK") {
			localScale *= 1.3f;
		}

		GameObject go_char = Singleton<ResourceManager>.instance.Load<GameObject>("character", character, true);

		if (go_char == null) {
			// A code with no loadable asset is replaced by the default character instead of making
			// the method return null.
			go_char = Singleton<ResourceManager>.instance.Load<GameObject>("character", "C_CH01_001", true);
		}

		GameObject go_instChar = Singleton<ResourceManager>.instance.Instantiate(go_char, null, false, false);

		Spine.Unity.SkeletonAnimation skel = go_instChar.GetComponent<Spine.Unity.SkeletonAnimation> ();
		if (animCompleteDel != null) {
			// The delegate stays attached to this skeleton, so it runs on every animation
			// completion until it is removed.
			skel.AnimationState.Complete += animCompleteDel;
		}

		// SetParent keeps the world position, but the local position and scale are written right
		// after, so only the values passed in count.
		go_instChar.transform.SetParent (parent);
		go_instChar.transform.localPosition = localPos;
		go_instChar.transform.localScale = localScale;
		go_instChar.GetComponent<MeshRenderer> ().sortingOrder = sortingOrder;
		// Copies the parent's layer onto the whole character tree.
		GOHelper.setLayerRecursive(go_instChar, parent.gameObject.layer);

		return skel;
	}

	// 로딩팝업에서 사용되는 캐릭터(OnDemand, Dependency 에 없는 에셋) 소환
	public static Spine.Unity.SkeletonAnimation InstantiateCharacterForLoadingPopup (
		string character, Transform parent, Vector3 localPos, Vector3 localScale,
		int sortingOrder, Spine.AnimationState.TrackEntryDelegate animCompleteDel = null) 
	{
		if(string.IsNullOrEmpty(character)) {
			character = "C_CH01_001";
		}
		
		string charType = ParseCharacterType(character);
		
		// 림의 경우
		if(charType == "C_RJ") {
			localScale *= 0.85f;
		}else if(charType == "C_SK") {
			localScale *= 1.3f;
		}

		string path = "ForLoadingPopup/" + character;
		
		// Loads from the ForLoadingPopup folder of Resources rather than through ResourceManager.
		// The instance is then placed the same way as in InstantiateCharacter.
		GameObject go_char = Resources.Load<GameObject>(path);
		
		GameObject go_instChar = (GameObject)GameObject.Instantiate(go_char);
		
		Spine.Unity.SkeletonAnimation skel = go_instChar.GetComponent<Spine.Unity.SkeletonAnimation> ();
		if (animCompleteDel != null) {
			skel.AnimationState.Complete += animCompleteDel;
		}
		
		go_instChar.transform.SetParent (parent);
		go_instChar.transform.localPosition = localPos;
		go_instChar.transform.localScale = localScale;
		go_instChar.GetComponent<MeshRenderer> ().sortingOrder = sortingOrder;
		GOHelper.setLayerRecursive(go_instChar, parent.gameObject.layer);
		
		return skel;
	}

	public static string ParseCharacterType(string code) {
		// Keeps the first four characters, e.g. "C_CH01_001" gives "C_CH". A code shorter than
		// four characters makes Remove throw.
		string type = code.Remove (4);
		return type;
	}

	public static string GetTodaysBTSpriteName() {
		// Chooses by the prefix of the character code stored in GlobalDataManager.UserData. A
		// prefix not listed gives an empty name.
		switch (ParseCharacterType(GlobalDataManager.UserData.userCharCode)) {
		case "C_RJ":
			return "skill_rj";
		case "C_CH":
			return "skill_chimmy";
		case "C_MA":
			return "skill_mang";
		case "C_CK":
			return "skill_cooky";
		case "C_SK":
			return "skill_shooky";
		case "C_KY":
			return "skill_koya";
		case "C_TT":
			return "skill_tata";
		default:
			return string.Empty;
		}
	}

	public static void SetCharacterIcon(UISprite sprite, int _tierNo, string _charCode)
	{
		// E.g. tier 1 and "C_CH01_001": splitting on '_' gives "001" as the third part, so the
		// atlas is "C_01_001". D3 has no effect on a string argument, so the part is used as it
		// is. The code needs at least two underscores.
		string atlasName = string.Format("C_0{0}_{1:D3}", _tierNo, _charCode.Split('_')[2]);
		string atlasPath = string.Format("{0}/{1}", "charactersprite", atlasName);

		// The atlas is loaded only when it is missing or different, so repeated calls for icons in
		// the same atlas reuse it.
		if(sprite.atlas == null || !sprite.atlas.name.Equals(atlasName))
		{
			sprite.atlas = Singleton<ResourceManager>.instance.Load<UIAtlas>(atlasPath, atlasName, false);
		}

		sprite.spriteName = _charCode;
	}
	
	public static void SetCharacterIcon(UISprite character, string charCode)
	{
		CharInfoData data = MasterData.instance.GetCharInfoData(charCode);
		if(data == null) 
		{
			// An unknown code leaves the sprite unchanged.
			return;
		}
		SetCharacterIcon (character, data.tier, charCode);
	}
	
	public static string setCharacterAnimation(Spine.Unity.SkeletonAnimation skel, string animName, bool loop = false, bool applySound = false, int track = 0) {
		string soundName = null;
		// A null skeleton returns null without playing anything.
		if (skel == null) {
			return soundName;
		}
		// SetAnimation replaces whatever is playing on that track.
		skel.AnimationState.SetAnimation (track, animName, loop);
		if (applySound) {
			// The type comes from the object's name, so the name must start with a character code
			// for a voice to be found.
			string charType = ParseCharacterType(skel.name);

			// Voices exist only for the CLEAR, FAIL, JOY and TODAY animations. Each branch maps
			// the same seven prefixes to a sound name; anything else leaves soundName null, so
			// nothing plays.
			if(animName == "CLEAR")
			{
				if(charType == "C_RJ"){
					soundName = "vc_ct_rj_clear";
				}else if(charType == "C_MA"){
					soundName = "vc_ct_mang_clear";
				}else if(charType == "C_KY"){
					soundName = "vc_ct_koya_clear";
				}else if(charType == "C_CK"){
					soundName = "vc_ct_cooky_clear";
				}else if(charType == "C_SK"){
					soundName = "vc_ct_shooky_clear";
				}else if(charType == "C_CH"){
					soundName = "vc_ct_chimmy_clear";
				}else if(charType == "C_TT"){
					soundName = "vc_ct_tata_clear";
				}

				if(soundName != null) {
					Singleton<SoundManager>.instance.PlaySound(soundName, false, 0f, true);
				}
			}
			else if(animName == "FAIL")
			{
				if(charType == "C_RJ"){
					soundName = "vc_ct_rj_fail";
				}else if(charType == "C_MA"){
					soundName = "vc_ct_mang_fail";
				}else if(charType == "C_KY"){
					soundName = "vc_ct_koya_fail";
				}else if(charType == "C_CK"){
					soundName = "vc_ct_cooky_fail";
				}else if(charType == "C_SK"){
					soundName = "vc_ct_shooky_fail";
				}else if(charType == "C_CH"){
					soundName = "vc_ct_chimmy_fail";
				}else if(charType == "C_TT"){
					soundName = "vc_ct_tata_fail";
				}

				if(soundName != null) {
					Singleton<SoundManager>.instance.PlaySound(soundName, false, 0f, true);
				}
			}
			else if(animName == "JOY")
			{
				if(charType == "C_RJ"){
					soundName = "vc_ct_rj_joy";
				}else if(charType == "C_MA"){
					soundName = "vc_ct_mang_joy";
				}else if(charType == "C_KY"){
					soundName = "vc_ct_koya_joy";
				}else if(charType == "C_CK"){
					soundName = "vc_ct_cooky_joy";
				}else if(charType == "C_SK"){
					soundName = "vc_ct_shooky_joy";
				}else if(charType == "C_CH"){
					soundName = "vc_ct_chimmy_joy";
				}else if(charType == "C_TT"){
					soundName = "vc_ct_tata_joy";
				}

				if(soundName != null) {
					Singleton<SoundManager>.instance.PlaySound(soundName, false, 0f, true);
				}
			}
			else if(animName == "TODAY") // hello
			{
				if(charType == "C_RJ"){
					soundName = "vc_ct_rj_today";
				}else if(charType == "C_MA"){
					soundName = "vc_ct_mang_today";
				}else if(charType == "C_KY"){
					soundName = "vc_ct_koya_today";
				}else if(charType == "C_CK"){
					soundName = "vc_ct_cooky_today";
				}else if(charType == "C_SK"){
					soundName = "vc_ct_shooky_today";
				}else if(charType == "C_CH"){
					soundName = "vc_ct_chimmy_today";
				}else if(charType == "C_TT"){
					soundName = "vc_ct_tata_today";
				}

				if(soundName != null) {
					Singleton<SoundManager>.instance.PlaySound(soundName, false, 0f, true);
				}
			}
		}
		// Returns the name of the sound that was started, or null when none was, so callers can
		// tell whether a voice played.
		return soundName;
	}
		
    public static void SetIcon(UISprite _sprite, string _itemCode, bool makePixelPerpect = false)
	{
		const string atlasName = "uicommon";

		// The sprite must already have an atlas, since its name is read before any load.
		if (!_sprite.atlas.name.Equals (atlasName)) {
			_sprite.atlas = Singleton<ResourceManager>.instance.LoadOnlyHighAsset<UIAtlas>("atlas", atlasName, true);
		}

		if(_itemCode.Contains("HEART_")){
			// Every heart code shares one icon; e.g. "HEART_10" becomes the sprite
			// "icon_HEART_FREE".
			_itemCode = "HEART_FREE";
		}
		
		string spriteName = "icon_" + _itemCode;
		
		_sprite.spriteName = spriteName;
		if(makePixelPerpect) _sprite.MakePixelPerfect();
    }
    
    public static string GetRewardText(string _code)
    {
        string result = string.Empty;
        // The Contains tests run in order, so a code holding "C_" anywhere takes the character
        // branch even if it also holds "IT_" or "BS_".
        if (_code.Contains("C_"))
        {
            CharInfoData charInfo = MasterData.instance.GetCharInfoData(_code);

            if (charInfo != null)
            {
                // The display-name key is the character code from the master record.
                result = MasterData.instance.getString(charInfo.charcode);
            }
        }
        else if (_code.Contains("IT_") || _code.Contains("BS_"))
        {
            result = MasterData.instance.getString(_code + "_NM");
        }
        else
        {
            // Other codes are read as "COM_" plus the code; e.g. "RUBY" gives the key "COM_RUBY".
            result = MasterData.instance.getString("COM_" + _code);
        }
        return result;
    }

    public static string GetRewardText(string _type, string _code)
    {
        string result = string.Empty;
        // Types not listed, and "HEARTFREE", give an empty string.
        switch (_type)
        {
            case "RUBY":
                result = MasterData.instance.getString("COM_RUBY");
                break;
            case "HEART":
                result = MasterData.instance.getString("COM_HEART");
                break;
            case "COIN":
                result = MasterData.instance.getString("COM_COIN");
                break;
            case "TICKET":
                // Any ticket code other than "TICKET_RG" is shown with the COM_TICKET_CG text.
                if (_code.Equals("TICKET_RG"))
                {
                    result = MasterData.instance.getString("COM_TICKET_RG");
                }
                else
                {
                    result = MasterData.instance.getString("COM_TICKET_CG");
                }
                break;
            case "ITEM":
            case "BOOST":
                result = MasterData.instance.getString(_code + "_NM");
                break;
            case "CHAR":
                CharInfoData charInfo = MasterData.instance.GetCharInfoData(_code);
                if (charInfo != null)
                {
                    result = MasterData.instance.getString(charInfo.charcode);
                }
                break;
            case "HEARTFREE":
                result = string.Empty;
                break;
        }
        return result;
    }
    
    public static string GetRewardText(string _type, string _code, int _cnt)
    {
        string result = string.Empty;
        switch (_type)
        {
            case "RUBY":
                // The currency product strings take the count as argument 0, while
                // COM_PRODUCTNM_01 below takes the name as argument 0 and the count as argument 1.
                result = string.Format(MasterData.instance.getString("COM_PRODUCTNM_11"), _cnt);
                break;
            case "HEART":
                result = string.Format(MasterData.instance.getString("COM_PRODUCTNM_31"), _cnt);
                break;
            case "COIN":
                result = string.Format(MasterData.instance.getString("COM_PRODUCTNM_21"), _cnt);
                break;
            case "TICKET":
                if (_code.Equals("TICKET_RG"))
                {
                    result = string.Format(MasterData.instance.getString("COM_PRODUCTNM_01"), MasterData.instance.getString("COM_TICKET_RG"), _cnt);
                }
                else
                {
                    result = string.Format(MasterData.instance.getString("COM_PRODUCTNM_01"), MasterData.instance.getString("COM_TICKET_CG"), _cnt);
                }
                break;
            case "ITEM":
            case "BOOST":
                result = string.Format(MasterData.instance.getString("COM_PRODUCTNM_01"), MasterData.instance.getString(_code + "_NM"), _cnt);
                break;
            case "CHAR":
                CharInfoData charInfo = MasterData.instance.GetCharInfoData(_code);
                if (charInfo != null)
                {
                    // Character rewards show only the name; _cnt is not used.
                    result = MasterData.instance.getString(charInfo.charcode);
                }
                break;
            case "HEARTFREE":
                result = string.Empty;
                break;
        }
        return result;
    }

    public static void changeAtlas(UISprite sprite, string atlasName) {
        // The atlas is loaded as a GameObject, and its UIAtlas component is taken.
        GameObject go_atlas = Singleton<ResourceManager>.instance.LoadOnlyHighAsset<GameObject>("Atlas", atlasName, true);
        sprite.atlas = go_atlas.GetComponent<UIAtlas>();
    }

    public static string GetStringKey(string productType)
    {
        switch (productType)
        {
            case "RUBY":
                return "COM_RUBY";
            case "COIN":
                return "COM_COIN";
            case "HEART":
                return "COM_HEART";
        }
        // Types other than these three give null, not an empty string.
        return null;
    }
	
	public static Transform setRandomChildActive(Transform parent) {
		int cnt = parent.childCount;
		// The int overload of Random.Range excludes the upper bound, so the pick is 0 to cnt-1.
		// With no children the loop does not run and null is returned.
		int active = Random.Range (0, cnt);
		Transform at = null;
		for(int i=0; i<cnt; i++) {
			Transform child = parent.GetChild(i);
			if(i==active) {
				// Exactly one child ends up active, and every other child is deactivated.
				child.gameObject.SetActive(true);
				at = child;
			}else {
				child.gameObject.SetActive(false);
			}
		}
		return at;
	}
}

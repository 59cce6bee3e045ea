/*
 * Shows a character package popup with a row of character panels, one for each package in the
 * group named by the first scene info. Packages missing from the server's list are drawn as
 * purchased. Selecting a panel rebuilds the main panel for that package: spine character, stars,
 * price and product labels. Panels match datas by index through currentSelect. A purchase goes
 * through a confirm popup and a buy request, then either closes the popup or runs initCharPopup
 * again with the new list.
 */
using UnityEngine;

using System.Collections.Generic;
using Spine.Unity;
using System;

public class PopupCharPackage : MonoBehaviour
{
	/// <summary>
	/// Packages still for sale as reported by the server; a code missing here counts as purchased.
	/// </summary>
	private List<PackageSceneInfo> 	sceneInfoes;
    /// <summary>
    /// Master-data packages of the group, in the same order as characterPanels.
    /// </summary>
    private List<PackageData> 		datas;

	public Transform[]	characterPanels;

	public BTLabel		remainTimeLabel;
	public Transform	spinePoint;
	public BTLabel		mainNameLabel;

	public Transform[]	stars;
	public BTLabel		enablePriceLabel;
	public BTLabel		disablePriceLabel;

	public GameObject	enablePriceBtn;
	public GameObject	disablePriceBtn;

	public GameObject	enableProduct1;
	public GameObject	disableProduct1;

	public GameObject	characterOn;

	public BTLabel		product2NameLabel;
	public BTLabel		disableProduct2NameLabel;

	public BTLabel		titleDesc;

	/// <summary>
	/// Panel now chosen; null until the first selection.
	/// </summary>
	private Transform	currentSelect;
	/// <summary>
	/// Spine character spawned under spinePoint; destroyed before each rebuild and on close.
	/// </summary>
	private GameObject	character;

	private static Action onResult;

	/// <summary>
	/// When called with playSound false after a purchase, currentSelect is kept, so the same panel
	/// stays chosen.
	/// </summary>
	public void initCharPopup(List<PackageSceneInfo> res, bool playSound = true) {
		if (playSound) {
			Singleton<SoundManager>.instance.PlaySound("popup_basic");
			currentSelect = null;
		}

		// More than seven scene infos are rejected and the popup is left as it was.
		if (res.Count > 7) {
			Debug.LogError("invalid package count");
			return;
		}

		this.sceneInfoes = res;
		this.datas = MasterData.instance.getPackageList(res[0].group);

        // Loops over datas, so the group must not hold more packages than there are panels.
        for(int i = 0; i < datas.Count; i++)
        {
			PackageData data = datas[i];
			setupCharacter(characterPanels[i], data);
        }

		// After a purchase the kept panel was already refreshed inside makePurchaseComplete, and
		// makeSelect returns at once for it. On first open nothing is selected yet, so panel 0 is
		// selected and refreshed here.
		if (currentSelect == null)
			makeSelect(characterPanels[0], true);
		else
			makeSelect(currentSelect, true);
			
		// Counts down from the first info's remaining time and closes the popup when it reaches
		// zero.
		StartCoroutine(PanelUIRight.timeCheck( GOHelper.GetUnixTimeAtNow(),  res[0].rmnTime, remainTimeLabel, () =>{
			onCloseBtn();
		}));
	}

	
    public void setupCharacter(Transform trans, PackageData data)
    {
		// A package is purchased when its code is not among the server's scene infos.
		bool purchased = !checkExistInfo(data.pg_code);
		string charCode = data.producttype1;

		makePurchaseComplete(trans, charCode, purchased, data);
    }

	public void makePurchaseComplete(Transform trans, string charCode, bool purchased, PackageData data) {
		UISprite	char_img  		= trans.Find("IMG_Char").GetComponent<UISprite>();
		BTLabel		char_name		= trans.Find("TXT_Char_Name").GetComponent<BTLabel>();

		CharInfoData charInfo = MasterData.instance.GetCharInfoData(charCode);

		GOHelper.SetCharacterIcon(char_img, charInfo.tier, charCode);

		// Purchased panels are dimmed grey; available ones keep full colour with an orange-gold
		// name.
		if (purchased) {
			char_img.color = new Color(0.309f, 0.309f, 0.309f);
			char_name.color = new Color(0.663f, 0.663f, 0.663f);
		} else {
			char_img.color = new Color(1f, 1f, 1f);
			char_name.color = new Color(1f, 0.698f, 0.0627f);
		}

		char_name.usingStrTable = false;
		char_name.text = MasterData.instance.getString(charInfo.getMainCharName());

		// Purchased panels show the disabled background and the purchased mark and hide their
		// toggle.
		trans.Find("IMG_List_BG/IMG_BG_disable").gameObject.SetActive(purchased);

		trans.Find("OBJ_Toggle").gameObject.SetActive(!purchased);
		trans.Find("IMG_Purcharced").gameObject.SetActive(purchased);

		// Refreshes the main panel only for the chosen panel, which keeps it current when the list
		// is rebuilt.
		if (currentSelect == trans) {
			refreshMainPanel(data);
		}
	}

	/// <summary>
	/// Choosing the panel already selected does nothing. Otherwise trans gets its toggle on, all
	/// other panels get theirs off, and the main panel shows the package at the same index.
	/// </summary>
	public void makeSelect(Transform trans, bool forceSelect) {
		if (currentSelect == trans) return;

		int idx = 0;
		int findIdx = -1;

		foreach(Transform t in characterPanels) {
			if (t == trans) {
				currentSelect = t;
				findIdx = idx;
				t.Find("OBJ_Toggle/IMG_Togglle_On").gameObject.SetActive(true);
			} else {
				t.Find("OBJ_Toggle/IMG_Togglle_On").gameObject.SetActive(false);
			}

			idx ++;
		}

		// If trans is not one of the panels, every toggle is now off and the main panel keeps its
		// old contents.
		if (findIdx == -1) {
			Debug.LogError("can't find character panel.");
			return;
		}

		refreshMainPanel(datas[findIdx]);
	}

	/// <summary>
	/// Returns the package at currentSelect's index, or null when nothing is selected.
	/// </summary>
	public PackageData getCurrentData() {
		int idx = 0;
		foreach(Transform t in characterPanels) {
			if (t == currentSelect) {
				return datas[idx];
			}

			idx++;
		}

		return null;
	}

	public void refreshMainPanel(PackageData data) {
		bool purchased = !checkExistInfo(data.pg_code);
		string charCode = data.producttype1;
		CharInfoData charInfo = MasterData.instance.GetCharInfoData(charCode);

		// The character is drawn one sorting order above this popup's panel, so it appears in
		// front of it.
		UIPanel panel = GetComponent<UIPanel>();
		int sortingOrder = panel.sortingOrder;
		// Only one spawned character exists at a time; the old one goes before a new one is made.
		if (character != null) {
			Destroy(character);
			character = null;
		}
		SkeletonAnimation skljAnim = GOHelper.InstantiateCharacter(charCode, spinePoint,Vector3.zero, Vector3.one , sortingOrder + 1);
		this.character = (skljAnim as MonoBehaviour).gameObject;

		// Purchased packages show a darkened character with an IDLE loop; available ones show full
		// colour, the TODAY loop and the characterOn object.
		if (purchased) {
			characterOn.SetActive(false);

			skljAnim.skeleton.SetColor(new Color(0.1f, 0.1f, 0.1f, 1f));

			GOHelper.setCharacterAnimation(skljAnim, "IDLE", true);

		} else {
			characterOn.SetActive(true);
			skljAnim.skeleton.SetColor(new Color(1.0f, 1.0f, 1.0f, 1.0f));

			GOHelper.setCharacterAnimation(skljAnim, "TODAY", true);
		}

		enableProduct1.SetActive(!purchased);
		disableProduct1.SetActive(purchased);

		mainNameLabel.text = data.pg_code;
		titleDesc.Format("POP_CHAR_PACKAGE_DESC", MasterData.instance.getString(charCode));

		// Hides all stars before refreshStars turns on as many as the tier.
		foreach(Transform trans in stars) {
			trans.gameObject.SetActive(false);
		}

		refreshStars(charInfo.tier);

		// The store's localized price for the package code fills both price labels.
		string localCurrencyCode = Singleton<Purchaser>.instance.GetPriceWithID(data.pg_code);

		enablePriceLabel.text 	= localCurrencyCode;
		disablePriceLabel.text	= localCurrencyCode;

		enablePriceBtn.SetActive(!purchased);
		disablePriceBtn.SetActive(purchased);

	product2NameLabel.Format("COM_PRODUCTNM_11", data.chargecount2);
	disableProduct2NameLabel.Format("COM_PRODUCTNM_11", data.chargecount2);
	}

	/// <summary>
	/// Lays out tier stars centred on zero, 32 units apart. Tier 2 puts stars at -16 and 16, and
	/// tier 3 at 0, -32 and 32. A tier outside 1 to 5 shows no stars.
	/// </summary>
	private void refreshStars(int tier) {
		switch (tier) {
		case 1:
			stars[0].gameObject.SetActive(true);
			stars[0].localPosition = new Vector3(0, 0, 0);
			break;
		case 2:
			stars[0].gameObject.SetActive(true);
			stars[1].gameObject.SetActive(true);
			stars[0].localPosition = new Vector3(-16, 0, 0);
			stars[1].localPosition = new Vector3(16, 0, 0);
			break;
		case 3:
			stars[0].gameObject.SetActive(true);
			stars[1].gameObject.SetActive(true);
			stars[2].gameObject.SetActive(true);

			stars[0].localPosition = new Vector3(0, 0, 0);
			stars[1].localPosition = new Vector3(-32, 0, 0);
			stars[2].localPosition = new Vector3(32, 0, 0);
			break;
		case 4:
			stars[0].gameObject.SetActive(true);
			stars[1].gameObject.SetActive(true);
			stars[2].gameObject.SetActive(true);
			stars[3].gameObject.SetActive(true);

			stars[0].localPosition = new Vector3(-16, 0, 0);
			stars[1].localPosition = new Vector3(-48, 0, 0);
			stars[2].localPosition = new Vector3(16, 0, 0);
			stars[3].localPosition = new Vector3(48, 0, 0);
			break;
		case 5:
			stars[0].gameObject.SetActive(true);
			stars[1].gameObject.SetActive(true);
			stars[2].gameObject.SetActive(true);
			stars[3].gameObject.SetActive(true);
			stars[4].gameObject.SetActive(true);

			stars[0].localPosition = new Vector3(0, 0, 0);
			stars[1].localPosition = new Vector3(-32, 0, 0);
			stars[2].localPosition = new Vector3(-64, 0, 0);
			stars[3].localPosition = new Vector3(32, 0, 0);
			stars[4].localPosition = new Vector3(64, 0, 0);
			break;
		}
	}

	/// <summary>
	/// Linear search of the server list by package code.
	/// </summary>
	private bool checkExistInfo(string code) {
		foreach (PackageSceneInfo info in sceneInfoes) {
			if (info.code == code) return true;
		}

		return false;
	}

    /// <summary>
    /// Destroys the spawned character and stops every sound, including the one started on open.
    /// </summary>
    public void onPopupClose()
    {
		if (character != null) {
			Destroy(character);
			character = null;
		}

		Singleton<SoundManager>.instance.StopAllSound();
    }

	public void onCloseBtn() {
		Singleton<PopupManager>.instance.Close(gameObject, 0.3f);
	}

	/// <summary>
	/// Expects the clicked button's parent to be one of characterPanels.
	/// </summary>
	public void onClickCharacter()
	{
		Transform parent = UIButton.current.transform.parent;
		makeSelect(parent, false);
	}

	/// <summary>
	/// Opens a confirm popup whose second callback buys the selected package. An empty or null
	/// package list in the reply means nothing is left to buy, so the popup closes and the left
	/// panel's package entry is cleared. Otherwise the popup is rebuilt without sound and keeps the
	/// selection.
	/// </summary>
	public void onPurchaseBtn() {
		PopupSystem ps = Singleton<PopupManager>.instance.Open<PopupSystem>(false);
		ps.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0.3f, () => { }, (GameObject obj) => {
			PackageData currentData = getCurrentData();
			PopupFirstPackage.sendPackageBuying(currentData.pg_code, (ToC_buyingpackage res) => {
				if (res.packageInfo == null || res.packageInfo.Count == 0) {
					Singleton<PopupManager>.instance.Close(gameObject);

					if (EpisodeManager.uiLeft != null)
						EpisodeManager.uiLeft.activeCharacterPackage(null);

					return;
				}

				initCharPopup(res.packageInfo, false);
			});
		});

		ps.SetSystemText("POP_PURCHASE_STR_01");
	}

	/// <summary>
	/// Builds a local list in the same shape as the server's package list: five scene infos in
	/// group PG_CHAR_01, each with 604800 seconds (seven days) remaining.
	/// </summary>
	public List<PackageSceneInfo> makeFakeInfo() {
		ToC_packagescene res = new ToC_packagescene();
		res.packageInfo = new List<PackageSceneInfo>();

		PackageSceneInfo info = new PackageSceneInfo();
		info = new PackageSceneInfo();
		info.code = "PG_RJ_01";
		info.group = "PG_CHAR_01";
		info.imgUrl = string.Empty;
		info.rmnTime = 604800;
		res.packageInfo.Add(info);

		info = new PackageSceneInfo();
		info.code = "PG_CHIMMY_01";
		info.group = "PG_CHAR_01";
		info.imgUrl = string.Empty;
		info.rmnTime = 604800;
		res.packageInfo.Add(info);

		info = new PackageSceneInfo();
		info.code = "PG_COOKY_01";
		info.group = "PG_CHAR_01";
		info.imgUrl = string.Empty;
		info.rmnTime = 604800;
		res.packageInfo.Add(info);

		info = new PackageSceneInfo();
		info.code = "PG_KOYA_01";
		info.group = "PG_CHAR_01";
		info.imgUrl = string.Empty;
		info.rmnTime = 604800;
		res.packageInfo.Add(info);

		info = new PackageSceneInfo();
		info.code = "PG_MANG_01";
		info.group = "PG_CHAR_01";
		info.imgUrl = string.Empty;
		info.rmnTime = 604800;
		res.packageInfo.Add(info);

		return res.packageInfo;
	}
}

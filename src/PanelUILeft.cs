/*
 * Shows the left-side quest button and two timed package offers: a first-purchase package and a
 * character package. Each activate method either hides its button when the info is null, or shows
 * it once, adds it to activeBtns and lays the active buttons out in order on the slots named "0",
 * "1", ... under parent. The character package also spawns a random Spine character and starts the
 * shared PanelUIRight.timeCheck countdown, which hides the button again when time runs out. The
 * click handlers request package details for the stored PackageInfo and open the matching popup.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine.Unity;

public class PanelUILeft : MonoBehaviour {

    public GameObject questBtn;
    public BadgeEvent obj_QuestNew;

    #region 2.1 life -> package
    public Transform parent;
    public GameObject packageFirst;
    public GameObject packageCharacter;
    public BTLabel firstRemainTimeLabel;
    public BTLabel characterRemainTimeLabel;
    public GameObject firstBadgeObj;
    public BTLabel firstBadgeTxt;
    public GameObject characterBadgeObj;
    public BTLabel characterBadgeTxt;
    public Animator charPackageAnim;
    Coroutine characterPackageCoroutine;
    SkeletonAnimation sa;
    public Transform spineChar;
    /// <summary>
    /// Shown package buttons in the order they appeared; a button's position in this list is its
    /// slot number in refreshBtnsPosition.
    /// </summary>
    List<GameObject> activeBtns = new List<GameObject>();
    PackageInfo firstInfo;
    PackageInfo characterInfo;

    void Start()
    {
        packageFirst.SetActive(false);
        packageCharacter.SetActive(false);
        setFirstPackageBadgeText(null);
        setCharacterPackageBadgeText(null);

    }
    #endregion

    public void onQuestBtnClick()
    {
        // Requests the quests of userCurEpisode plus one, e.g. episode 4 when the current episode
        // is 3.
        PopupQuestList.sendEpisodeQuest(GlobalDataManager.UserData.userCurEpisode + 1); 
    }
    #region 2.1 life -> package
    public void activeFirstPackage(PackageInfo info)
    {
        if (info == null)
        {
            // Hiding drops the button from activeBtns, but the remaining buttons keep their places
            // until refreshBtnsPosition runs again.
            activeBtns.Remove(packageFirst);
            packageFirst.SetActive(false);
            return;
        }
        // A second call while the button is shown returns here, so firstInfo keeps the info from
        // the first call.
        if (activeBtns.Contains(packageFirst))
        {
            return;
        }
        firstInfo = info;
        packageFirst.SetActive(true);
        activeBtns.Add(packageFirst);
        refreshBtnsPosition();
        // The label named for remaining time shows the store price of PG_FIRST_01.
        string price = Singleton<Purchaser>.instance.GetPriceWithID("PG_FIRST_01");
        firstRemainTimeLabel.text = price;

    }
    public void activeCharacterPackage(PackageInfo info)
    {
        if (info == null)
        {
            if (characterPackageCoroutine != null)
            {
                StopCoroutine(characterPackageCoroutine);
                characterPackageCoroutine = null;
            }
            activeBtns.Remove(packageCharacter);
            packageCharacter.SetActive(false);
            return;
        }
        if (activeBtns.Contains(packageCharacter))
        {
            return;
        }


        // Every character holder is hidden first, so only the chosen character's holder ends up
        // active.
        foreach (Transform child in spineChar)
        {
            child.gameObject.SetActive(false);
        }

        if (info.characters != null)
        {
            int randIndex = UnityEngine.Random.Range(0, info.characters.Length);
            string assetName = info.characters[randIndex];
            // The first four letters of the asset name, upper-cased, name the holder child under
            // spineChar; an asset named abcd_01 goes under ABCD.
            string parentName = assetName.Substring(0, 4);
            Transform targetParent = spineChar.Find(parentName.ToUpper());
            targetParent.gameObject.SetActive(true);

            // The previous character is destroyed, so only one spawned character exists at a time.
            if (sa != null)
            {
                Destroy(sa.gameObject);
            }
            sa = GOHelper.InstantiateCharacter(assetName, targetParent, Vector3.zero, Vector3.one, 260);
        }
        characterInfo = info;
        packageCharacter.SetActive(true);
        activeBtns.Add(packageCharacter);
        refreshBtnsPosition();
       
        // When the countdown ends, activeCharacterPackage(null) stops the coroutine, clears its
        // handle and hides the button.
        characterPackageCoroutine = StartCoroutine(PanelUIRight.timeCheck(GOHelper.GetUnixTimeAtNow(), info.rmnTime, characterRemainTimeLabel, () =>
        {
            activeCharacterPackage(null);
        }));
    }

    public void refreshBtnsPosition()
    {
        for (int i = 0; i < activeBtns.Count; i++)
        {
            // Slot i is the child of parent named by the number, so the first active button goes
            // to child "0" and the second to "1".
            Transform p = parent.Find(i.ToString());
            activeBtns[i].transform.position = p.position;
        }
    }
    public void onFirstPackageClick()
    {
        ToS_packagescene toServer = new ToS_packagescene();
        // firstInfo must already have been set by activeFirstPackage before this click.
        toServer.packageType = firstInfo.packageType;
        Singleton<NetworkManager>.instance.sendPacket(toServer, (_res) =>
        {
            var recv = _res as ToC_packagescene;
            var popup = Singleton<PopupManager>.instance.Open<PopupFirstPackage>();
            popup.initFirstPopup(recv);
        }); 
    }

    public void onCharacterPackageClick()
    {
        ToS_packagescene toServer = new ToS_packagescene();
        toServer.packageType = characterInfo.packageType;

        Singleton<NetworkManager>.instance.sendPacket(toServer, (_res) =>
        {
            var recv = _res as ToC_packagescene;
            var popup = Singleton<PopupManager>.instance.Open<PopupCharPackage>();
            popup.initCharPopup(recv.packageInfo, true);
        });

    }
    #endregion

    public void setFirstPackageBadgeText(string text)
    {
        // Null or empty text hides the badge instead of showing an empty one.
        if (string.IsNullOrEmpty(text))
        {
            firstBadgeObj.SetActive(false);
            return;
        }
        firstBadgeObj.SetActive(true);
        firstBadgeTxt.text = text;
    }
    public void setCharacterPackageBadgeText(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            characterBadgeObj.SetActive(false);
            return;
        }
        characterBadgeObj.SetActive(true);
        characterBadgeTxt.text = text;
    }
}

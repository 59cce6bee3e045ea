/*
 * Shows a reward-received popup. initGiftBoxPopup fills the label and icon, raises the popup's
 * rendering order and plays a sound. Either button runs the caller's optional callback and then
 * closes the popup. The gift-box button also fetches the mailbox from the server and opens
 * PopupMailBoxList with the result.
 */
using UnityEngine;
using System;

public class PopupGiftBox : MonoBehaviour {
	public BTLabel rewardName;
	public UISprite rewardIcon;

	System.Action onOkay, onGiftBox;



	public void initGiftBoxPopup(string type, int rewardCount, System.Action _onOkay = null, System.Action _onGiftBox = null) {
		this.onOkay   = _onOkay;
		this.onGiftBox = _onGiftBox;

		this.rewardName.text = string.Format(MasterData.instance.getString("COM_REWARD_COUNT"), GOHelper.GetRewardText(type), rewardCount);
		GOHelper.SetIcon(rewardIcon, type, true);


		UIPanel myUIPanel = this.GetComponent<UIPanel>();
		// A depth below 10000 gets 5000 added through GOHelper to panel depths and particle sort
		// orders, e.g. 200 becomes 5200; a depth of 10000 or more is left unchanged.
		if(myUIPanel.depth < 10000) {
			GOHelper.addPanelDepthRecursive(this.transform, 5000);
			GOHelper.addParticleSortOrderRecursive(this.transform, 5000);
		}

		Singleton<SoundManager>.instance.PlaySound("popup_gift_box", false, 0f, true);
	}

	//< 우편함 버튼을 누르면 실행되는 함수
	public void onGiftBoxBtn () {
		if(onGiftBox != null) {
			this.onGiftBox.Invoke();
		}
		// The popup is closed before the request is sent, so the response callback touches only
		// UIManager's shared lists and the new mailbox popup.
		Singleton<PopupManager>.instance.Close(this.gameObject, 0f , null);

		// 우편함 정보를 요청하여 표시합니다.
		ToS_mailbox packet = new ToS_mailbox();

		Singleton<NetworkManager>.instance.sendPacket(packet, delegate(ToC_Base response) {
			ToC_mailbox res = response as ToC_mailbox;

			if (res.gift != null && res.gift.Count > 0 ) {
				Singleton<UIManager>.instance.list_GiftData.AddRange(res.gift);
			}

			if (res.items != null && res.items.Count > 0) {
				Singleton<UIManager>.instance.list_ItemStateData.AddRange(res.items);
			}

			foreach(var gift in Singleton<UIManager>.instance.list_GiftData) {
				gift.updTime = GOHelper.GetUnixTimeAtNow();
			}

			PopupMailBoxList popup = Singleton<PopupManager>.instance.Open<PopupMailBoxList>();
			// The mailbox popup's close callback empties both shared lists, so the next fetch does
			// not append to entries left from this one.
			popup.Init(delegate {
				Singleton<UIManager>.instance.list_GiftData.Clear();
				Singleton<UIManager>.instance.list_ItemStateData.Clear();
			});
			return;
		});
	}

	//< OK 버튼을 누르면 실행되는 함수
	public void onOkayBtn() {
		if(onOkay != null)
			onOkay.Invoke();
		Singleton<PopupManager>.instance.Close(this.gameObject, 0f , null);
	}
}

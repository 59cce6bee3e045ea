/*
 * Shows a one-time package offer and runs its purchase. initFirstPopup fills the popup from a
 * server reply that must hold exactly one package: a countdown that closes the popup when it ends,
 * the store price, a downloaded banner and the discount from master data. onPurchaseBtn asks the
 * player to confirm and then calls sendPackageBuying. sendPackageBuying chains three steps: it
 * fetches an order token from the server, buys through the store with that token's payload, and
 * sends the receipt back to the server. The Purchaser's b_Purchasing flag stays set while the
 * store step is running.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopupFirstPackage : MonoBehaviour
{
	public BTLabel priceLabel;

	public BTLabel remainTimeLabel;

	public BTLabel saleRatioLabel;

	public UI2DSprite banner;

	/// <summary>
	/// The single package entry taken from the reply in initFirstPopup; onPurchaseBtn reads its
	/// code later.
	/// </summary>
	private PackageSceneInfo info;

	public void initFirstPopup(ToC_packagescene res)
	{
		Singleton<SoundManager>.instance.PlaySound("popup_basic", false, 0f, true);
		// The sound still plays when the reply holds zero or several packages, but the popup is
		// then left without any data.
		if (res.packageInfo.Count != 1)
		{
			return;
		}
		this.info = res.packageInfo[0];
		// The countdown starts from the current Unix time and the package's remaining time,
		// writing into remainTimeLabel. The callback it is given closes this popup.
		base.StartCoroutine(PanelUIRight.timeCheck(GOHelper.GetUnixTimeAtNow(), this.info.rmnTime, this.remainTimeLabel, delegate
		{
			this.onCloseBtn();
		}));
		string priceWithID = Singleton<Purchaser>.instance.GetPriceWithID(this.info.code);
		this.priceLabel.text = priceWithID;
		string imgUrl = this.info.imgUrl;
		if (!string.IsNullOrEmpty(imgUrl))
		{
			Singleton<NetworkManager>.instance.sendDownloadImg(imgUrl, this.banner, true);
		}
		PackageData packageData = MasterData.instance.getPackageData(this.info.code);
		// The discount point is shown with a percent sign, so 30 becomes "30%".
		this.saleRatioLabel.text = string.Format("{0}%", packageData.discountpoint);
	}

	public void onCloseBtn()
	{
		Singleton<PopupManager>.instance.Close(base.gameObject, 0.3f, null, false);
	}

	/// <summary>
	/// Builds a reply holding one package entry in the shape initFirstPopup expects, so it passes
	/// that method's single-entry check.
	/// </summary>
	public ToC_packagescene makeFakeInfo()
	{
		ToC_packagescene toC_packagescene = new ToC_packagescene();
		toC_packagescene.packageInfo = new List<PackageSceneInfo>();
		PackageSceneInfo packageSceneInfo = new PackageSceneInfo();
		packageSceneInfo.code = "PG_FIRST_01";
		packageSceneInfo.group = null;
		packageSceneInfo.imgUrl = "http://blog.launchdarkly.com//wp-content/uploads/2015/09/testallthethings.png";
		packageSceneInfo.rmnTime = 604800L;
		toC_packagescene.packageInfo.Add(packageSceneInfo);
		return toC_packagescene;
	}

	public void onPurchaseBtn()
	{
		PopupSystem popup = Singleton<PopupManager>.instance.Open<PopupSystem>(false);
		popup.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, 0.3f, delegate
		{
		}, delegate(GameObject obj)
		{
			// When the purchase succeeds, this popup closes at once and the left panel, if
			// present, refreshes its first-package state.
			PopupFirstPackage.sendPackageBuying(this.info.code, delegate(ToC_buyingpackage res)
			{
				Singleton<PopupManager>.instance.Close(this.gameObject, 0f, null, false);
				if (EpisodeManager.uiLeft != null)
				{
					EpisodeManager.uiLeft.activeFirstPackage(null);
				}
			});
		});
		popup.SetSystemText("POP_PURCHASE_STR_01", new object[0]);
	}

	public static void sendPackageBuying(string productCode, Action<ToC_buyingpackage> onBuySuccess = null)
	{
		ToS_getpackageordertoken toS_getpackageordertoken = new ToS_getpackageordertoken();
		toS_getpackageordertoken.productCode = productCode;
		Singleton<NetworkManager>.instance.sendPacket(toS_getpackageordertoken, delegate(ToC_Base _res)
		{
			ToC_getpackageordertoken tocBase = _res as ToC_getpackageordertoken;
			// The flag is set before the store purchase starts, and both the success and the error
			// callbacks clear it.
			Singleton<Purchaser>.instance.b_Purchasing = true;
			Singleton<Purchaser>.instance.BuyProduct(productCode, tocBase.devPayload, delegate(string receipt, string payload)
			{
				Singleton<Purchaser>.instance.b_Purchasing = false;
				ToS_buyingpackage toS_buyingpackage = new ToS_buyingpackage();
				// The receipt goes back with the same payload and product code that came with the
				// order token.
				toS_buyingpackage.devPayload = tocBase.devPayload;
				toS_buyingpackage.receipt = receipt;
				toS_buyingpackage.productCode = productCode;
				Singleton<NetworkManager>.instance.sendPacket(toS_buyingpackage, delegate(ToC_Base _resBuy)
				{
					PopupSystem popupSystem = Singleton<PopupManager>.instance.Open<PopupSystem>(false);
					popupSystem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0.3f, null, null);
					popupSystem.SetSystemText("POP_PACKAGE_BUYCOMPLETE", new object[0]);
					if (onBuySuccess != null)
					{
						onBuySuccess(_resBuy as ToC_buyingpackage);
					}
				}, new object[0]);
			}, delegate(string errCode, string errMsg)
			{
				Singleton<Purchaser>.instance.b_Purchasing = false;
				PopupSystem popupSystem = Singleton<PopupManager>.instance.Open<PopupSystem>(false);
				popupSystem.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f, null, null);
				popupSystem.SetSystemText("POP_PURCHASE_CANCEL", new object[0]);
			});
		}, new object[0]);
	}
}

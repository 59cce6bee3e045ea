/*
 * Fills a profile slot with a self or friend frame and mask color, the picture for an SNS id
 * loaded through UIManager.GetProfile (or a dummy when the id is null or empty), and an optional
 * character icon.
 */
using UnityEngine;

public class ProfileItem : MonoBehaviour
{
	public GameObject obj_FrameMy;

	public GameObject obj_FrameFriend;

	public UISprite img_Mask;

	public GameObject obj_Dummy;

	public UI2DSprite img_Profile;

	public UISprite img_CharIcon;

	/// <summary>
	/// Records whether the dummy or the picture is in use, so ShowProfile toggles only that one.
	/// </summary>
	private bool b_Dummy;

	private string s_ProfileId;

	public void SetProfile(string snsId, bool me, Color _maskColor)
	{
		if (me)
		{
			obj_FrameMy.SetActive(true);
			obj_FrameFriend.SetActive(false);
			img_Mask.color = new Color(0.9647f, 0.7137f, 0.1412f, 1f);
		}
		else
		{
			obj_FrameMy.SetActive(false);
			obj_FrameFriend.SetActive(true);
			img_Mask.color = _maskColor;
		}
		s_ProfileId = snsId;
		if (!string.IsNullOrEmpty(snsId))
		{
			b_Dummy = false;
			obj_Dummy.SetActive(false);
			img_Profile.gameObject.SetActive(true);
			// Clears the previous picture, then takes whatever GetProfile returns at once.
			img_Profile.sprite2D = null;
			Sprite profile = Singleton<UIManager>.instance.GetProfile(snsId, delegate(Sprite sprite)
			{
				// A late callback is dropped if the item was destroyed or reused for another id
				// meanwhile.
				if (img_Profile != null && s_ProfileId == snsId)
				{
					img_Profile.sprite2D = sprite;
				}
			});
			img_Profile.sprite2D = profile;
		}
		else
		{
			b_Dummy = true;
			obj_Dummy.SetActive(true);
			img_Profile.gameObject.SetActive(false);
		}
	}

	public void SetCharIcon(string _charCode)
	{
		// img_CharIcon is optional; without it the call does nothing.
		if (img_CharIcon == null)
		{
			return;
		}
		else if (string.IsNullOrEmpty(_charCode))
		{
			img_CharIcon.gameObject.SetActive(false);
		}
		else
		{
			img_CharIcon.gameObject.SetActive(true);
			GOHelper.SetCharacterIcon(img_CharIcon, _charCode);
		}
	}

	public void ShowProfile(bool visible)
	{
		img_Mask.gameObject.SetActive(visible);
		if (b_Dummy)
		{
			obj_Dummy.SetActive(visible);
		}
		else
		{
			img_Profile.gameObject.SetActive(visible);
		}
		if (img_CharIcon != null)
		{
			img_CharIcon.gameObject.SetActive(visible);
		}
	}
}

/*
 * Shows the friend avatars attached to an episode or stage marker. The SetProfiles methods reset
 * state, fill one ProfileItem per friend and collapse them into a stack; ClickedProfile then
 * toggles between that stack and a spread row. friendCount and openMarginX, set by whichever
 * SetProfiles call ran last, drive the layout and visibility methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class FriendProfile : MonoBehaviour
{
	public ProfileItem[] list_Profile;
	public BoxCollider boxCollider;

	private bool b_OpenFriends = false;
	private int friendCount = 0;
	private float openMarginX = 58;

	public int index = -1;

	public void SetProfilesForEpisode(int episode)
	{
		index = episode;
		openMarginX = 78;
		b_OpenFriends = false;
		friendCount = 0;

		if(episode == -1)
		{
			gameObject.SetActive(false);
		}
		else if(episode < GlobalDataManager.maxEpisodeCount)
		{
			List<StageFriendData> list_Friend = Singleton<UIManager>.instance.list_EpisodeData[episode].friends;

			if(list_Friend == null || list_Friend.Count == 0)
			{
				gameObject.SetActive(false);
			}
			else
			{
				gameObject.SetActive(true);

				for(int i=0; i<list_Profile.Length; ++i)
				{
					list_Profile[i].gameObject.SetActive(false);
				}

				friendCount = list_Friend.Count;

				for(int i=0; i<friendCount; ++i)
				{
					list_Profile[i].gameObject.SetActive(true);
					list_Profile[i].SetCharIcon(list_Friend[i].curCharCode);
					// The SNS id is passed only for userType 2, and others get null; the second
					// argument is true when this friend is the current user.
					list_Profile[i].SetProfile((list_Friend[i].userType == 2 ? list_Friend[i].snsId : null), (GlobalDataManager.UserData.userID == list_Friend[i].userId ? true : false)
					                           , new Color(156/255f, 176/255f, 187/255f, 1));
				}

				ShowCloseFriend();
			}
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	public void SetProfilesForStage(int stage)
	{
		index = stage;
		openMarginX = 58;
		b_OpenFriends = false;
		friendCount = 0;

		// C# remainder keeps the sign of the dividend, so -1 stays -1 and reaches the hidden
		// branch, while 35 maps to 1.
		stage = stage % 17;

		if(stage == -1)
		{
			gameObject.SetActive(false);
		}
		else
		{
			List<StageFriendData> list_Friend = Singleton<UIManager>.instance.GetStageData(stage).friends;
			
			if(list_Friend == null || list_Friend.Count == 0)
			{
				gameObject.SetActive(false);
			}
			else
			{
				gameObject.SetActive(true);
				
				for(int i=0; i<list_Profile.Length; ++i)
				{
					list_Profile[i].gameObject.SetActive(false);
				}
				
				friendCount = list_Friend.Count;
				
				for(int i=0; i<friendCount; ++i)
				{
					list_Profile[i].gameObject.SetActive(true);
					list_Profile[i].SetProfile((list_Friend[i].userType == 2 ? list_Friend[i].snsId : null), (GlobalDataManager.UserData.userID == list_Friend[i].userId ? true : false)
					                           , new Color(132/255f, 146/255f, 152/255f, 1));
				}
				
				ShowCloseFriend();
			}
		}
	}

	public void SetVisibleFriendProfile(bool _visible)
	{
		// The loop starts at 1, so the first profile stays visible either way.
		for(int i=1; i<friendCount; ++i)
		{
			list_Profile[i].gameObject.SetActive(_visible);
		}
	}

	public void ClickedProfile()
	{
		b_OpenFriends = !b_OpenFriends;

		if(b_OpenFriends)
			ShowOpenFriend();
		else
			ShowCloseFriend();
	}

	private void ShowOpenFriend()
	{
		// While open, the hit area widens to 2000 by 2000; collapsing restores 76 by 75.
		boxCollider.size = new Vector3(2000, 2000, 0);

		// half is friendCount divided by two, rounded up. With 4 friends half is 2, and at margin
		// 58 the profiles land at 0, -58, 58 and 116. With 5 friends half is 3, and they land at
		// 0, -116, -58, 58 and 116.
		int half = friendCount/2;
		half += (friendCount % 2 == 1 ? 1 : 0);

		for(int i=0; i<friendCount; ++i)
		{
			list_Profile[i].ShowProfile(true);

			if(i == 0)
				list_Profile[i].transform.localPosition = new Vector3(0, 0, 0);
			else if(i < half)
				list_Profile[i].transform.localPosition = new Vector3(openMarginX * (i - half), 0, 0);
			else
				list_Profile[i].transform.localPosition = new Vector3(openMarginX * (i + 1 - half), 0, 0);
		}
	}

	private void ShowCloseFriend()
	{
		boxCollider.size = new Vector3(76, 75, 0);

		float margin = 8;

		for(int i=0; i<friendCount; ++i)
		{
			// Collapsed profiles are offset 8 units each into a stack, and all but the first hide
			// their profile.
			list_Profile[i].transform.localPosition = new Vector3(margin * i, 0, 0);

			if(i != 0)
				list_Profile[i].ShowProfile(false);
		}
	}
}

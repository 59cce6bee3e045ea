/*
 * Shows as many preset rank slots as there are friends in the list and hides the rest; the
 * friends' data itself is not read.
 */
using UnityEngine;
using System.Collections.Generic;

public class StageFriendRank : MonoBehaviour {

	public List<GameObject> list_StageFriendRank;



	public void Set_StageFriendRank(List<StageFriendData> _friendsRank)
	{
        


        for (int i = 0; i < list_StageFriendRank.Count; i++)
        {
            if (i < _friendsRank.Count)
                list_StageFriendRank[i].SetActive(true);
            else
                list_StageFriendRank[i].SetActive(false);
        }

    }
}

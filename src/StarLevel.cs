/*
 * Star row: Awake appends every child to listStar. SetStarLevel shows the first count stars and
 * hides the rest; a count of 0 or less hides all. It then enables the UIGrid component.
 */
using System.Collections.Generic;
using UnityEngine;

public class StarLevel : UIGrid
{
    public List<GameObject> listStar;

    void Awake()
    {
        for (int i = 0; i < transform.childCount; ++i)
        {
            listStar.Add(((Transform)transform.GetChild(i)).gameObject);
        }
    }

    public void SetStarLevel(int count)
    {
        for (int i = 0; i < listStar.Count; i++)
        {
            if (i < count)
            {
                listStar[i].gameObject.SetActive(true);
            }
            else
            {
                listStar[i].gameObject.SetActive(false);
            }
        }

        transform.GetComponent<UIGrid>().enabled = true;
    }
}

/*
 * Recycles a fixed set of BottomRankItem children as a wrap-around strip over the stage ranking
 * rows in UIManager's list_StageRankData. Init gathers the items and fills them starting near a
 * focus row. It then positions the panel and hooks the panel's clip movement, so scrolling drives
 * WrapContent. WrapContent sends any item more than half the strip length from the view center to
 * the opposite end. MoveItem then loads that item with the row one strip length ahead or behind.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TestScroll : UIWrapContent
{
    #region 인스펙터에서 초기화

    /// <summary>
    /// Filled by Init. Its count sets the strip length in WrapContent and the row step in MoveItem.
    /// </summary>
    public List<BottomRankItem> list_RankItem;
    #endregion

    #region 일반 변수

    /// <summary>
    /// First ranking row to show; SetChildIndex advances it once per child while filling.
    /// </summary>
    int start;
    /// <summary>
    /// Row to keep in view; SetChildIndex sets it to a fixed value.
    /// </summary>
    int focus;

    #endregion
    #region 실제 로직

    /// <summary>
    /// The empty override keeps the base setup from running by itself, so Init must be called to
    /// sort the children and hook clip movement.
    /// </summary>
    protected override void Start()
    {
    }

    public void Init()
    {
        // Sorts mChildren by position and lays them out through ResetChildPositions while
        // mFirstTime is still set, so UpdateItem makes no callbacks yet.
        SortBasedOnScrollMovement();

        for (int i = 0; i < mChildren.Count; ++i)
        {
            // Children without a BottomRankItem are skipped. Entries are appended, so the list
            // holds one entry per child only if it starts empty.
            if (mChildren[i].GetComponent<BottomRankItem>() != null)
            {
                list_RankItem.Add(mChildren[i].GetComponent<BottomRankItem>());
            }
        }
        // Must follow the gathering loop, because it indexes list_RankItem by child position.
        SetChildIndex();

        if (mScroll != null)
        {
            // From here on, every clip move of the panel runs the base OnMove, which calls
            // WrapContent.
            mScroll.GetComponent<UIPanel>().onClipMove = OnMove;
        }
        // Clearing this lets UpdateItem raise onInitializeItem from now on.
        mFirstTime = false;
    }
    
    /// <summary>
    /// Places child i at i * itemSize along x, or downward along y when vertical. With itemSize
    /// 100, child 2 goes to x 200 or y -200.
    /// </summary>
    protected override void ResetChildPositions()
    {
        for (int i = 0; i < mChildren.Count; ++i)
        {
            Transform t = mChildren[i];
            t.localPosition = mHorizontal ? new Vector3(i * itemSize, 0f, 0f) : new Vector3(0f, -i * itemSize, 0f);
            UpdateItem(t, i);
        }
    }

    public override void WrapContent()
    {
        // Half the strip length. With itemSize 100 and 10 items, extents is 500 and ext2 is 1000.
        float extents = itemSize * list_RankItem.Count * 0.5f;
        Vector3[] corners = mPanel.worldCorners;

        // Converts the panel's world corners into this object's local space, so they compare with
        // item localPositions. Corner 0 is bottom-left and corner 2 is top-right.
        for (int i = 0; i < 4; ++i)
        {
            Vector3 v = corners[i];
            v = mTrans.InverseTransformPoint(v);
            corners[i] = v;
        }

        Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);
        bool allWithinRange = true;
        float ext2 = extents * 2f;

        if (mHorizontal)
        {
            float min = corners[0].x - itemSize;
            float max = corners[2].x + itemSize;

            for (int i = 0; i < list_RankItem.Count ; ++i)
            {
                BottomRankItem t = list_RankItem[i];
                float distance = t.transform.localPosition.x - center.x;
                // An item more than extents left of center is sent forward by ext2. At distance
                // -520 with the numbers above, its position moves 1000 to the right, and MoveItem
                // gives it the row list_RankItem.Count ahead.
                if (distance < -extents)
                {
                    Vector3 pos = t.transform.localPosition;
                    pos.x += ext2;
                    distance = pos.x - center.x;
                    int realIndex = Mathf.RoundToInt(pos.x / itemSize);

                    // If the target row is past the end of the data, MoveItem returns without
                    // changing the item.
                    MoveItem(t, true, pos);
                }
                else if (distance > extents)
                {
                    Vector3 pos = t.transform.localPosition;
                    pos.x -= ext2;
                    distance = pos.x - center.x;
                    int realIndex = Mathf.RoundToInt(pos.x / itemSize);
                    
                    MoveItem(t, false, pos);                  
                }

                // Deactivates items outside the clip area plus one item of margin on each side. A
                // pressed item keeps its current active state.
                if (cullContent)
                {
                    distance += mPanel.clipOffset.x - mTrans.localPosition.x;
                    if (!UICamera.IsPressed(t.transform.gameObject))
                        NGUITools.SetActive(t.transform.gameObject, (distance > min && distance < max), false);
                }
            }
        }
        else
        {
            float min = corners[0].y - itemSize;
            float max = corners[2].y + itemSize;

            for (int i = 0, imax = mChildren.Count; i < imax; ++i)
            {
                Transform t = mChildren[i];
                float distance = t.localPosition.y - center.y;

                if (distance < -extents)
                {
                    Vector3 pos = t.localPosition;
                    pos.y += ext2;
                    distance = pos.y - center.y;
                    int realIndex = Mathf.RoundToInt(pos.y / itemSize);

                    // The vertical branch moves the transform itself and is bounded by minIndex
                    // and maxIndex rather than by the rank data. Equal bounds mean no limit.
                    if (minIndex == maxIndex || (minIndex <= realIndex && realIndex <= maxIndex))
                    {
                        t.localPosition = pos;
                        UpdateItem(t, i);
                    }
                    else
                    {
                        allWithinRange = false;
                    }
                }
                else if (distance > extents)
                {
                    Vector3 pos = t.localPosition;
                    pos.y -= ext2;
                    distance = pos.y - center.y;
                    int realIndex = Mathf.RoundToInt(pos.y / itemSize);

                    if (minIndex == maxIndex || (minIndex <= realIndex && realIndex <= maxIndex))
                    {
                        t.localPosition = pos;
                        UpdateItem(t, i);
                    }
                    else
                    {
                        allWithinRange = false;
                    }
                }
                else if (mFirstTime) UpdateItem(t, i);

                if (cullContent)
                {
                    distance += mPanel.clipOffset.y - mTrans.localPosition.y;
                    if (!UICamera.IsPressed(t.gameObject))
                        NGUITools.SetActive(t.gameObject, (distance > min && distance < max), false);
                }
            }
        }

        // Turns restriction on and invalidates bounds, so the scroll view recomputes its extent
        // after items have moved.
        mScroll.restrictWithinPanel = true;
        mScroll.InvalidateBounds();
    }

    void SetChildIndex()
    {
        // With focus 18: 30 rows and 10 items give start 16 (18 is not above 20). 25 rows give
        // start 15, so the strip ends on the last row. Fewer rows than items give start 0.
        focus = 18;
        if (Singleton<UIManager>.instance.list_StageRankData.Count >= list_RankItem.Count)
        {
            if (focus > Singleton<UIManager>.instance.list_StageRankData.Count - list_RankItem.Count)
            {
                start = Singleton<UIManager>.instance.list_StageRankData.Count - list_RankItem.Count;
            }
            else
            {
                start = focus - 2;
            }
        }
        else
        {
            start = 0;
        }

        if (start < 0)
        {
            start = 0;
        }

        for (int i = 0; i < mChildren.Count; ++i)
        {
            // Children beyond the last row are hidden and parked at the origin, still carrying the
            // row index they would hold, so MoveItem can step from it.
            if (start >= Singleton<UIManager>.instance.list_StageRankData.Count)
            {
                list_RankItem[i].gameObject.SetActive(false);
                list_RankItem[i].Set_Index(start);
                list_RankItem[i].Set_Position(Vector3.zero);
            }
            else
            {
                list_RankItem[i].gameObject.SetActive(true);
                list_RankItem[i].Set_Rank(Singleton<UIManager>.instance.list_StageRankData[start], start);
            }
            start++;
        }

        // localPosition and clipOffset shift by equal and opposite amounts, the same pairing
        // UIScrollView uses when it scrolls. The view opens one item in unless the focus is at
        // either end.
        if (focus < 2)
        {
            mPanel.transform.localPosition = Vector3.zero;
            mPanel.clipOffset = Vector2.zero;
        }

        else if (focus >= Singleton<UIManager>.instance.list_StageRankData.Count - 2)
        {
            if (Singleton<UIManager>.instance.list_StageRankData.Count <= 3)
            {
                mPanel.transform.localPosition = Vector3.zero;
                mPanel.clipOffset = Vector2.zero;
            }
            else if(Singleton<UIManager>.instance.list_StageRankData.Count == 4)
            {
                mPanel.transform.localPosition = new Vector3(-itemSize , 0 , 0);
                mPanel.clipOffset = new Vector2(itemSize, 0);
            }
            else
            {
                // With more than four rows and the focus near the end, a fixed 372-unit offset is
                // used instead of a multiple of itemSize.
                mPanel.transform.localPosition = new Vector3(-372f, 0, 0);
                mPanel.clipOffset = new Vector2(372f, 0);
            }          
        }
        else
        {
            mPanel.transform.localPosition = new Vector3(-itemSize , 0, 0);
            mPanel.clipOffset = new Vector2(itemSize, 0);
        }
    }

    /// <summary>
    /// Steps a recycled item a full strip length through the data. With 10 items, index 5 becomes
    /// row 15 when _right is set. Otherwise it would become row -5, which is rejected and leaves
    /// the item unchanged.
    /// </summary>
    void MoveItem(BottomRankItem _item , bool _right , Vector3 _pos)
    {
        if (_right)
        {
            if (_item.index + list_RankItem.Count >= Singleton<UIManager>.instance.list_StageRankData.Count)
            {
                return;
            }
            _item.Set_Rank(Singleton<UIManager>.instance.list_StageRankData[_item.index + list_RankItem.Count] , _item.index + list_RankItem.Count);
            _item.Set_Position(_pos);
            
        }
        else
        {
            if(_item.index - list_RankItem.Count < 0)
            {
                return;
            }
            _item.Set_Rank(Singleton<UIManager>.instance.list_StageRankData[_item.index - list_RankItem.Count], _item.index - list_RankItem.Count);
            _item.Set_Position(_pos);
        }      
    }

    protected override void UpdateItem(Transform item, int index)
    {
        // Suppresses callbacks during the initial layout run from Init.
        if (mFirstTime)  return;
        if (onInitializeItem != null)
        {
            // Derives the row from the position: x 300 with itemSize 100 gives realIndex 3.
            // Vertical items sit at negative y and give negative values.
            int realIndex = (mScroll.movement == UIScrollView.Movement.Vertical) ?
                Mathf.RoundToInt(item.localPosition.y / itemSize) :
                Mathf.RoundToInt(item.localPosition.x / itemSize);
            onInitializeItem(item.gameObject, index, realIndex);
        }
    }
    #endregion
}

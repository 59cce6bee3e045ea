/*
 * Shows page objects one at a time, sliding the current page out left and the next in from the
 * right on each click, while dots mark the page. initObjs stores the objects, lays out the dots
 * and shows page 0. onClick either runs tweenLeft, whose completion advances setCurrentPage, or on
 * the last page calls closeAction and destroys the scroller. tweenLock stops a click from starting
 * a second slide mid-tween.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DG.Tweening;

public class TextureScroller : MonoBehaviour {

	/// <summary>
	/// Parks the next page to the right and is the target x when the current page slides out.
	/// </summary>
	private const int width = 920;
	private const int halfWidth = 320;
	private const int height = 1136;

	private bool isDragging = false;

	private Vector3 startPos;


	private int currentPage = 0;

	
	private enum DragDir {
		None = 0,
		Left,
		Right
	}

	/// <summary>
	/// Keyed by GameObject name, but pages are looked up by index string, so the objects must be
	/// named 0, 1, 2 and so on.
	/// </summary>
	public Dictionary<string, GameObject> type3Object;

	private Vector3[] pivotPos =
	{
		new Vector3(-halfWidth * 2, 0, 0), 
		new Vector3(0, 0, 0), 
		new Vector3(halfWidth * 2, 0, 0)
	};

	public Transform[] pages; 

	private bool tweenLock = false;

	
	public void initObjs (GameObject[] objs)
	{
		if (objs == null || objs.Length < 1)
		{
			Debug.LogError("invalid texture parameter");
			return;
		}

		this.type3Object = new Dictionary<string, GameObject>();

		UIPanel scrollPanel = this.GetComponent<UIPanel>();
		UIPanel indicatorPanel = transform.Find("PageIndicator").GetComponent<UIPanel>();


		// Dots get the panel depth plus 2 and pages plus 1, so the indicator draws above every
		// page.
		GOHelper.setPanelDepthRecursive(indicatorPanel.transform , scrollPanel.depth + 2);

		foreach (GameObject obj in objs)
		{
			GOHelper.setLayerRecursive(obj, LayerMask.NameToLayer("PopupLayer"));

			obj.SetActive(false);

			GOHelper.setPanelDepthRecursive(obj.transform, scrollPanel.depth + 1);

			this.type3Object.Add(obj.name, obj);
		}

		setupPageCount(objs.Length);

		setCurrentPage(0);
	}

	private GameObject current;
	private GameObject next;

	private void setCurrentPage (int page)
	{
		this.currentPage = page;

		for (int i = 0; i < pages.Length; i++) {
			if (page == i)
			{
				pages[i].Find("On").gameObject.SetActive(true);
			}

			else
			{
				pages[i].Find("On").gameObject.SetActive(false);
			}
		}

		bool descried = false;

		descried = this.type3Object.TryGetValue(page.ToString(), out current);
		
		if (!descried)
		{
			Debug.LogError("page not exist.");
			return;
		}

		// On the last page no key page + 1 exists, so TryGetValue sets next to null and only the
		// current page is shown.
		descried = this.type3Object.TryGetValue((page + 1).ToString(), out next);

		current.transform.localPosition = Vector3.zero;
		current.SetActive(true);
		

		if (next != null)
		{
			next.transform.localPosition = new Vector3(width, 0, 0);
			next.SetActive(true);
		}
	}

	private void setupPageCount (int count)
	{
		Transform indicator = this.transform.Find("PageIndicator");

		if (count <= 1)
		{
			indicator.gameObject.SetActive(false);
			return;
		}

		pages = new Transform[count];

		GameObject dot = indicator.Find("Dot0").gameObject;

		pages[0] = dot.transform;

		for (int i = 0; i < count - 1; i++)
		{
			pages[i + 1] = Singleton<ResourceManager>.instance.Instantiate(dot, indicator).transform;
		}

		float unitWidth = 23f;
		float unitPadding = 10f;
		// With three dots: 23*3 + 10*2 = 89, giving x of -34.5, -1.5 and 31.5 before the int cast
		// truncates them to -34, -1 and 31.
		float pageAreaWidth = unitWidth * count + unitPadding * (count - 1) ;

		for(int i = 0 ; i < count ; i++)
		{
			int xPos = (int)(- pageAreaWidth * 0.5f + i * unitWidth + (i+1)* unitPadding);
			pages[i].transform.localPosition = new Vector3(xPos, 0 , 0);
		}
	}


	private void tweenLeft ()
	{
		this.tweenLock = true;

		Tweener animation = current.transform.DOLocalMove(new Vector3(-width, 0) , 0.5f);
		
		if (next != null)
		{
			next.transform.DOLocalMove(Vector3.zero, 0.5f);
		}

		// Runs when the current page's tween ends, and clearing the lock here lets the next click
		// through.
		animation.onComplete = () => 
		{ 
			current.SetActive(false);
			this.tweenLock = false; 
			setCurrentPage(currentPage + 1); 
		};
		
	}

	// Update is called once per frame
	public void Update () {
	}


	public void onClick ()
	{
		if (tweenLock)
			return;

		// With three objects, a click on page 2 closes instead of sliding.
		if (currentPage >= this.type3Object.Count - 1)
		{
			onCloseBtn();
			return;

		}
		tweenLeft();
	}

	public Action closeAction;

	public void onCloseBtn()
	{
		if (closeAction != null)
		{
			closeAction();
		}
		Destroy(this.gameObject);
	}
}

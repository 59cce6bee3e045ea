using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A scrolling list of cells cloned from cellPrefab; cells past the count are kept, inactive. Each
/// index is filled by the owner's method named onUpdateCell, taking (int index, GameObject cell),
/// looked up on the table and its parents; with no name, the first method of that form is taken
/// (owners of two tables name theirs).
/// </summary>
public class UITableView : MonoBehaviour
{
	public GameObject cellPrefab;
	public string onUpdateCell;
	public float cellSize = 100f;
	public bool horizontal;
	public int loadCount;
	public int focusIndex;

	List<GameObject> cells = new List<GameObject>();
	MonoBehaviour receiver;
	MethodInfo method;

	public List<GameObject> GetCellList()
	{
		return cells;
	}

	public void SetCellCount(int count)
	{
		if (cellPrefab.transform.parent == transform)
			cellPrefab.SetActive(false);
		while (cells.Count < count)
			cells.Add(NGUITools.AddChild(gameObject, cellPrefab));
		for (int i = 0; i < cells.Count; i++)
		{
			cells[i].SetActive(i < count);
			cells[i].transform.localPosition = horizontal ? new Vector3(i * cellSize, 0f, 0f) : new Vector3(0f, -i * cellSize, 0f);
		}
		loadCount = count;
		focusIndex = Mathf.Clamp(focusIndex, 0, Mathf.Max(count - 1, 0));
	}

	public void SetFocusCellItemIndex(int index, bool animate = false)
	{
		focusIndex = Mathf.Clamp(index, 0, Mathf.Max(loadCount - 1, 0));
		UpdateCellItemAtRange(0, loadCount);
	}

	public void UpdateCellItemAtRange(int start, int count)
	{
		for (int i = Mathf.Max(start, 0); i < start + count && i < loadCount; i++)
			updateCell(i);
	}

	/// <summary>
	/// After the owner took the entry at index out of its list: the row goes after duration and the
	/// rows below move up.
	/// </summary>
	public void UpdateCellItemToRemove(int index, float duration)
	{
		StartCoroutine(removeCell(index, duration));
	}

	IEnumerator removeCell(int index, float duration)
	{
		yield return new WaitForSeconds(duration);
		SetCellCount(loadCount - 1);
		UpdateCellItemAtRange(index, loadCount - index);
	}

	void updateCell(int index)
	{
		if (method == null)
		{
			foreach (MonoBehaviour mb in GetComponentsInParent<MonoBehaviour>(true))
			{
				foreach (MethodInfo m in mb.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
				{
					ParameterInfo[] p = m.GetParameters();
					if (p.Length == 2 && p[0].ParameterType == typeof(int) && p[1].ParameterType == typeof(GameObject)
						&& (string.IsNullOrEmpty(onUpdateCell) || m.Name == onUpdateCell))
					{
						receiver = mb;
						method = m;
						break;
					}
				}
				if (method != null)
					break;
			}
		}
		if (method != null)
			method.Invoke(receiver, new object[] { index, cells[index] });
	}
}

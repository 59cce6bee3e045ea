/*
 * Sends left-mouse press, release and drag positions to GameManager as world points each frame.
 * Touch input is examined only in frames with no mouse event or ongoing drag.
 */
using UnityEngine;

public class GameInput : MonoBehaviour
{
	public Vector2 posCurrScr;

	private Camera mainCamera;

	private GameManager gameManager;

	/// <summary>
	/// Set on press and cleared on release, so every frame between them sends onDragging, even if
	/// the pointer has not moved.
	/// </summary>
	private bool isDragging;

	private void Start()
	{
		mainCamera = GameObject.Find("Camera").GetComponent<Camera>();
		gameManager = GetComponent<GameManager>();
	}

	private void Update()
	{
		if (!ProcessMouse())
		{
			int touchCount = Input.touchCount;
			if (touchCount == 1)
			{
				ProcessGesture();
			}
			else if (touchCount > 1)
			{
				ResetTouchinfo();
			}
		}
	}

	private bool ProcessMouse()
	{
		if (Input.GetMouseButtonDown(0))
		{
			Vector3 vector = mainCamera.ScreenToWorldPoint(Input.mousePosition);
			gameManager.onTouchDown(vector);
			isDragging = true;
			return true;
		}
		if (Input.GetMouseButtonUp(0))
		{
			Vector3 vector2 = mainCamera.ScreenToWorldPoint(Input.mousePosition);
			gameManager.onTouchEnd(vector2);
			isDragging = false;
			return true;
		}
		if (isDragging)
		{
			Vector3 vector3 = mainCamera.ScreenToWorldPoint(Input.mousePosition);
			gameManager.onDragging(vector3);
			return true;
		}
		return false;
	}

	public void ResetTouchinfo()
	{
	}

	private void ProcessGesture()
	{
	}
}

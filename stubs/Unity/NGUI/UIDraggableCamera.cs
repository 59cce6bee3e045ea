// Stand-in for NGUI's UIDraggableCamera: a camera moved opposite to drags on objects that point at it.
using UnityEngine;

public class UIDraggableCamera : MonoBehaviour
{
	public Vector2 scale = Vector2.one;

	public void Drag(Vector2 delta)
	{
		transform.localPosition -= new Vector3(delta.x * scale.x, delta.y * scale.y, 0f);
	}
}

// Stand-in for NGUI's UIRect: base of widgets and panels with anchor offsets and alpha; nothing is drawn.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[System.Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();

	public bool isAnchored { get { return leftAnchor.target || rightAnchor.target || bottomAnchor.target || topAnchor.target; } }

	public abstract float alpha { get; set; }
	public abstract Vector3[] worldCorners { get; }

	protected virtual void Awake() { }
	protected void Start() { }
}

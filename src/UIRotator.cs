using UnityEngine;

public class UIRotator : MonoBehaviour {

	Vector3 prevPos;

	// Use this for initialization
	void Start () 
	{
		prevPos = transform.position;
	}

	// Update is called once per frame
	void Update () 
	{
		// The object is rotated to face its movement direction. The 90-degree subtraction makes
		// the sprite's up axis point along the movement.
		Vector3 diff = transform.position - prevPos;
		// Without movement the previous rotation is kept, which avoids Atan2(0,0) snapping the
		// angle to zero.
		if (diff != Vector3.zero)
		{
			float angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
			angle -= 90;
			transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
		}
		prevPos = transform.position;
	}
}

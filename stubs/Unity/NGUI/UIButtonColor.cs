// Stand-in for NGUI's UIButtonColor: names the object whose tint would follow the press state; nothing is drawn.
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
	public GameObject tweenTarget;
	bool mEnabled = true;

	// Off when the component is disabled or switched off through this property (NGUI turns the collider off).
	public virtual bool isEnabled { get { return enabled && mEnabled; } set { mEnabled = value; } }
}

// Stand-in for NGUI's UIWidgetContainer: common base of grid, button and progress bar stand-ins.
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}

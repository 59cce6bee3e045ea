// Stand-in for NGUI's UIFont: a bitmap font reference; nothing is drawn.
using UnityEngine;

public class UIFont : MonoBehaviour
{
}

// Stand-in for Unity Standard Assets' BlurOptimized camera effect: a component the scripts switch on and off; nothing is blurred.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class BlurOptimized : MonoBehaviour { }
}

// Stand-in for UnityEngine.UI (uGUI): the scripts only import the namespace; one placeholder type makes it exist.
namespace UnityEngine.UI
{
	public abstract class Graphic : MonoBehaviour { }
}

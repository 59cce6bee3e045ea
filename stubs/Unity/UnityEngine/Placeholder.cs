// Stand-in for UnityEngine: placeholder until the runtime lands.
namespace UnityEngine { }

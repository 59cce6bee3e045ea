// Stand-in for NGUI's UIDrawCall: carries the material a widget would be drawn with; nothing is drawn.
using UnityEngine;

[System.Serializable]
public class UIDrawCall
{
	Material mMaterial;
	public Material dynamicMaterial { get { if (mMaterial == null) mMaterial = new Material(Shader.Find("Unlit/Transparent Colored")); return mMaterial; } }
}

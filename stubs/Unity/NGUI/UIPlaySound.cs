// Stand-in for NGUI's UIPlaySound: marks a button that plays its own click sound; no sound device.
using UnityEngine;

public class UIPlaySound : MonoBehaviour
{
	public AudioClip audioClip;
}

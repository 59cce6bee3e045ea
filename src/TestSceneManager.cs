using UnityEngine;

/// <summary>
/// The scroll test screen's start: lays its stage nodes down the scroll view, gap apart, once their Awake has found it.
/// </summary>
public class TestSceneManager : MonoBehaviour
{
	public float gap = 200f;

	void Start()
	{
		TestStage[] stages = GetComponentsInChildren<TestStage>();
		for (int i = 0; i < stages.Length; i++)
			stages[i].InitStage(i, new Vector3(0f, -i * gap, 0f));
	}
}

/*
 * Drives a background texture's shader scroll and stretches its clouds as the panel's vertical
 * clip offset changes. TestStage reads maxSize from here.
 */
using UnityEngine;

public class TestScrollManager : MonoBehaviour
{
    public Transform stage;
    public UITexture texture;

    private UIPanel panel;

    public float baseSize = 1f;
    public float gapSize = 0.025f;
    public float minSize = 0.5f;
    public float maxSize = 1.5f;

    /// <summary>
    /// The difference of these two, 912, is the offset range mapped onto extra scale. At
    /// clipOffset.y 912 the scale reaches 1.2 by 1.1125.
    /// </summary>
    float textureSize = 2048;
    float viewHeight = 1136;

    // Use this for initialization
    void Start()
    {
        panel = transform.GetComponent<UIPanel>();
    }

    // Update is called once per frame
    void Update()
    {
        // drawCall is null until NGUI has drawn the texture, so the material cannot be reached
        // before then.
        if (texture.drawCall != null)
        {
            //배경 스크롤
            texture.drawCall.dynamicMaterial.SetFloat("_ScrollFactor", panel.clipOffset.y);

            //배경위 구름들 크기 조절
            texture.transform.localScale = new Vector3(1 + panel.clipOffset.y * (0.2f / (textureSize - viewHeight)), 1 + panel.clipOffset.y * (0.1125f / (textureSize - viewHeight)), 1);
        }
       
    }
}

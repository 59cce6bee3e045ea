/*
 * Shows an episode cutscene image: it loads the texture for the episode and sub-index from
 * Resources, fades it in over 0.1 s, holds it for waitTime, and fades it out. After the fade-out
 * it hides the panel and runs the close callback. The timers live in fields shared with the
 * coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class PanelCut : MonoBehaviour
{
    [SerializeField]
    public UITexture texture;

    private Action onCloseAction;

    const float tweenTime = 0.1f;
    float accumTime = 0f;
    float waitTime = 0f;

    int subIdx = 0;

    int episode = 0;

    public void showCut(int episodeNum, Action onClose)
    {
        subIdx = 0;
        this.episode = episodeNum;
        this.onCloseAction = onClose;

        gameObject.SetActive(true);
        showImage();
		// Sets the hold time before the coroutine starts, since its second loop counts it down.
		waitTime = 2f;
        StartCoroutine(tweenAlpha());
    }

    void showImage()
    {
        // The path is built as episode then sub-index, for example episode 3 gives
        // "Texture/EpisodeCut/3_0".
        var texture2d = Resources.Load(string.Format("Texture/EpisodeCut/{0}_{1}", episode, subIdx)) as Texture;

        if (null == texture2d)
        {
            gameObject.SetActive(false);
            return;
        }
    
        texture.mainTexture = texture2d;

    }

    IEnumerator tweenAlpha()
    {
        accumTime = 0f;

        while (true)
        {
            accumTime += Time.deltaTime;

            // Capped at 1, so with tweenTime 0.1 a 0.05 s frame gives alpha 0.5 and a second one
            // gives 1.
            float ratio = Math.Min(1f, accumTime / tweenTime);
            Color color = texture.color;
            color.a = ratio;

            texture.color = color;

            if (1f <= ratio)
                break;


            yield return null;
        }

        while (true)
        {
            waitTime -= Time.deltaTime;

            if (0f >= waitTime)
                break;

            yield return null;
        }

        // Resets the shared timer so the fade-out starts from full opacity.
        accumTime = 0f;

        while (true)
        {
            accumTime += Time.deltaTime;

            float ratio = Math.Min(1f, accumTime / tweenTime);
            Color color = texture.color;
            color.a = 1f - ratio;
            texture.color = color;

            if (1f <= ratio)
                break;

            yield return null;
        }

        // The panel is hidden before the callback runs, so the callback sees it already inactive.
        gameObject.SetActive(false);

        if (null != onCloseAction)
            onCloseAction();
    }


    private enum ShowingState
    {
        fadein,
        showing,
        fadeout,
    };

    public void onClick()
    {
    }
}

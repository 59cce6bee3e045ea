/*
 * Relays the animation-end call to the single callback set through setAnimationEndAction. A later
 * set replaces it, and nothing runs while it is null.
 */
using UnityEngine;
using System;

public class AnimationEvent : MonoBehaviour
{
    private Action animationEndAction;
    public void setAnimationEndAction(Action action)
    {
        animationEndAction = action;
    }
    public void onAnimationEnd()
    {
        if (animationEndAction != null)
        {
            animationEndAction();
        }
    }

    public void onAnimationEvent(string data0)
    {

    }
}

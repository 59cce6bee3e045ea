/*
 * Button that clears the tween target and, on each click, plays the BTN_Basic animation from an
 * Animator it adds in Awake if none exists.
 */
using UnityEngine;

public class BTButton : UIButton
{
    void Awake()
    {
        tweenTarget = null;

        if (gameObject.GetComponent<Animator>() == null)
            gameObject.AddComponent<Animator>();
        gameObject.GetComponent<Animator>().runtimeAnimatorController = Resources.Load("Animation/BTN_Basic") as RuntimeAnimatorController;
    }
    protected override void OnClick()
    {
        base.OnClick();
        gameObject.GetComponent<Animator>().Play("BTN_Basic");
    }

}

/*
 * Plays a short reward animation in which a coin, heart or ruby icon flies between two world
 * positions. ShowIcon stores the callback, hides every child effect and starts the coroutine. The
 * coroutine raises the popup manager's front guard, tweens the matching bullet along a curved
 * three-point path, then swaps the bullet for the end effect at the target. After fixed waits it
 * refreshes the top UI, hides itself, runs the callback and lowers the guard. A type string other
 * than the four handled ones runs the same timings and sound but shows no icon.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class FlyingIcon : MonoBehaviour
{
	public GameObject obj_StartEffect;

	public GameObject obj_Coin;
	public GameObject obj_Heart;
	public GameObject obj_Ruby;

	public GameObject obj_CoinBullet;
	public GameObject obj_HeartBullet;
	public GameObject obj_RubyBullet;

	public GameObject obj_CoinEndEffect;
	public GameObject obj_HeartEndEffect;
	public GameObject obj_RubyEndEffect;

	/// <summary>
	/// Kept in a field so the coroutine can call it at the end; a second ShowIcon before the first
	/// finishes replaces it.
	/// </summary>
	private System.Action endCallBack = null;

	public void ShowIcon(string _type, Vector3 _startWorldPos, Vector3 _endWorldPos, System.Action _endCallBack = null)
	{
		endCallBack = _endCallBack;

		gameObject.SetActive(true);

		// Every effect starts hidden so that only the pieces for the requested type turn on, even
		// when this object is reused.
		obj_StartEffect.SetActive(false);
			
		obj_Coin.SetActive(false);
		obj_Heart.SetActive(false);
		obj_Ruby.SetActive(false);

		obj_CoinBullet.SetActive(false);
		obj_HeartBullet.SetActive(false);
		obj_RubyBullet.SetActive(false);

		obj_CoinEndEffect.SetActive(false);
		obj_HeartEndEffect.SetActive(false);
		obj_RubyEndEffect.SetActive(false);

		StartCoroutine(CorShowFlyingIcon(_type, _startWorldPos, _endWorldPos));
	}

	private IEnumerator CorShowFlyingIcon(string _type, Vector3 _startWorldPos, Vector3 _endWorldPos)
	{
		Singleton<PopupManager>.instance.enableFrontGuard (true);

		// Reads the manual width and height of the first root object in the active scene that has
		// a UIRoot; it stays zero when none has one.
		Vector3 resolutionSize = Vector2.zero;
		GameObject[] rootObjs = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
		for(int i=0; i<rootObjs.Length; ++i)
		{
			UIRoot uiO = rootObjs[i].GetComponent<UIRoot>();
			if(uiO != null)
			{
				resolutionSize = new Vector3(uiO.manualWidth, uiO.manualHeight);
				break;
			}
		}

		//StartEffect
		obj_StartEffect.transform.position = _startWorldPos;
		obj_StartEffect.SetActive(true);

		float dis = Mathf.Sqrt(Mathf.Pow((_endWorldPos.x - _startWorldPos.x), 2) + Mathf.Pow((_endWorldPos.y - _startWorldPos.y), 2));
		float time = 0.8f;
		time = Mathf.Min(time, 0.8f);

		// Bends the path toward x = 0 and slightly upward in proportion to the 2D distance. For
		// example, start (1,0) and end (1,2) give dis 2 and a control point of (0.7, 0.2); a start
		// at x ≤ 0 bends to the right instead.
		Vector3 centerPos = _startWorldPos + new Vector3((_startWorldPos.x > 0 ? -dis : dis) * 0.15f, dis * 0.1f);
		Vector3[] pathPos = new Vector3[3];
		pathPos[0] = _startWorldPos;
		pathPos[1] = centerPos;
		pathPos[2] = _endWorldPos;

		switch(_type)
		{
		case "RUBY":
			{
				//Icon
				obj_Ruby.SetActive(true);
				obj_RubyBullet.SetActive(true);
				obj_RubyBullet.transform.position = _startWorldPos;
				// Catmull-Rom passes through all three points, and InCubic makes the bullet start
				// slowly and speed up into the target.
				obj_RubyBullet.transform.DOPath(pathPos, time, DG.Tweening.PathType.CatmullRom, DG.Tweening.PathMode.Ignore).SetEase(Ease.InCubic);
			}
			break;
			
		case "HEART":
		case "HEART_FREE":
			{
				obj_Heart.SetActive(true);
				obj_HeartBullet.SetActive(true);
				obj_HeartBullet.transform.position = _startWorldPos;
				obj_HeartBullet.transform.DOPath(pathPos, time, DG.Tweening.PathType.CatmullRom, DG.Tweening.PathMode.Ignore).SetEase(Ease.InCubic);
			}
			break;
			
		case "COIN":
			{
				obj_Coin.SetActive(true);
				obj_CoinBullet.SetActive(true);
				obj_CoinBullet.transform.position = _startWorldPos;
				obj_CoinBullet.transform.DOPath(pathPos, time, DG.Tweening.PathType.CatmullRom, DG.Tweening.PathMode.Ignore).SetEase(Ease.InCubic);
			}
			break;
		}

		// The sound key is the lower-cased type plus "_buy", so "COIN" plays "coin_buy" and the
		// free heart shares "heart_buy".
		if (_type.Equals ("HEART_FREE")) {
			this.PlaySound ("HEART");
		} 
		else {
			this.PlaySound (_type);
		}

		yield return new WaitForSeconds(time);

		switch(_type)
		{
		case "RUBY":
			{
				obj_RubyBullet.SetActive(false);
				obj_RubyEndEffect.SetActive(true);
				obj_RubyEndEffect.transform.position = _endWorldPos;
			}
			break;

		case "HEART":
		case "HEART_FREE":
			{
				obj_HeartBullet.SetActive(false);
				obj_HeartEndEffect.SetActive(true);
				obj_HeartEndEffect.transform.position = _endWorldPos;
			}
			break;

		case "COIN":
			{
				obj_CoinBullet.SetActive(false);
				obj_CoinEndEffect.SetActive(true);
				obj_CoinEndEffect.transform.position = _endWorldPos;
			}
			break;
		}

		yield return new WaitForSeconds(0.5f);

		Singleton<PopupManager>.instance.panelUITop.SetTopUI();

		yield return new WaitForSeconds(0.2f);

		//End
		gameObject.SetActive(false);
		if(endCallBack != null)
			endCallBack();

		Singleton<PopupManager>.instance.enableFrontGuard (false);
	}

	private void PlaySound(string _type)
	{
		Singleton<SoundManager>.instance.PlaySound(_type.ToLower()+"_buy");
	}
}

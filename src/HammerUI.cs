/*
 * Shows and fires the king hammer. showSelect places a full-width selection bar on a board row,
 * and onOkayBtn, once that bar is visible, plays the effect and schedules the row burst and the
 * closing of this UI. b_UseKingHammer allows this only once, and nothing in this class clears it.
 */
using UnityEngine;

public class HammerUI : MonoBehaviour
{
	private GameObject select;
	public Vector2 hitPos;

	public bool b_UseKingHammer = false;

	void Awake()
	{
		select = transform.Find("Item_hamer_square").gameObject;
		select.SetActive(false);
	}

	public void onOkayBtn()
	{
		if (select.activeInHierarchy == false)
			return;

		if (b_UseKingHammer == true)
			return;

		b_UseKingHammer = true;

		GameManager gm = GameManager.instance;
		GameObject ob = EffectHelper.instantiateEffect("Item_hamer_UI_sellect");
		Singleton<SoundManager>.instance.PlaySound("game_fail_hammer");
		
		gm.setFrontUILayer(ob);
		ob.transform.position = select.transform.position;

		// Invoke looks these methods up by name, so burstBlock and closeUI must keep their names.
		// The burst lands at 0.7 seconds and the UI hides at 1.2 seconds.
		Invoke("burstBlock", 0.7f);
		
		Invoke("closeUI", 1.2f);
		Singleton<SoundManager>.instance.StopSound("game_fail_hammer_tap", true);
	}

	public void burstBlock()
	{
		GameManager.instance.kingHammerBurst3Line(Board.positionToIdx(hitPos));
	}

	public void closeUI()
	{
		gameObject.SetActive(false);
	}

	public void showSelect(Vector3 pos)
	{
		if (b_UseKingHammer == true)
			return;

		Singleton<SoundManager>.instance.PlaySound("game_fail_hammer_tap");
		GameManager gm = GameManager.instance;
		Vector2 tmpxy = Board.positionToIdx(pos);
		// A target on or past the top or bottom valid row is moved one row inward; with validTop
		// 9, a tap on row 9 becomes row 8.
		if (tmpxy.y >= gm.board.validTop)
		{
			tmpxy = new Vector2(tmpxy.x, tmpxy.y-1);
		}
		else if (tmpxy.y <= gm.board.validBtm)
		{
			tmpxy = new Vector2(tmpxy.x, tmpxy.y+1);
		}
		hitPos =  Board.idxToPosition(tmpxy);

		select.transform.localPosition = new Vector3(0, hitPos.y, 0);
		UISprite normalBox = select.transform.Find("Square_line").GetComponent<UISprite>();
		UISprite plusBox = select.transform.Find("Square_line_add").GetComponent<UISprite>();
		// The bar spans every valid column plus 60: columns 0 to 7 are 8 columns, giving 8 × gap +
		// 60.
		int xSize = (gm.board.validRight-gm.board.validLeft)+1;
		normalBox.width = (int)IngameDefines.gap * xSize + 60;
		plusBox.width = (int)IngameDefines.gap * xSize + 60;

		// Both particle boxes narrow by 0.2 for each column the board is short of the full width,
		// and never by less than 0.2. A board 2 columns narrower narrows them by 0.4.
		float sizePlus = (IngameDefines.xSize - xSize) * 0.2f; 
		if(sizePlus <= 0.2f) sizePlus = 0.2f;
		ParticleSystem particleViolet = select.transform.Find("Particle_violet").GetComponent<ParticleSystem>();
		ParticleSystem.ShapeModule shapeModule = particleViolet.shape;
		Vector3 boxScale = shapeModule.box;
		boxScale.x -= sizePlus;
		shapeModule.box = boxScale;
		ParticleSystem particleBlue = select.transform.Find("Particle_blue").GetComponent<ParticleSystem>();
		shapeModule = particleBlue.shape;
		boxScale = shapeModule.box;
		boxScale.x -= sizePlus;
		shapeModule.box = boxScale;

		select.gameObject.SetActive(true);
	}
}

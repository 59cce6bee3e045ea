/*
 * Controls how one board tile looks, using tk2d sprites on child objects. Awake finds the layer,
 * hit, space and white-flash children, starts endless blink tweens on the hit and space overlays,
 * and hides the layer. setSprite chooses what is shown for each tile type. The supply-arrow
 * methods spawn an effect that Update keeps at the arrow child's position. PlayMove handles
 * motion, and the passing animation pair handles the passing-tile loop.
 */
using UnityEngine;
using DG.Tweening;

public class Tile : MonoBehaviour {
	private const int layerCount = 1;
	public  EN_TILE			tileType;
	/// <summary>
	/// One entry per child named layer1, layer2 and so on, up to layerCount.
	/// </summary>
	private tk2dSprite[]           layer;
	private tk2dSpriteAnimator[]   layerSpriteAnimator;
	private tk2dSprite				baseSprite;

	public  tk2dSprite		drawHelper;
	public  tk2dSprite		spaceTile;
	public  tk2dSprite		lastbonusWhiteEffect;

	private tk2dSpriteAnimator	spriteAnimator;

	private Tweener currentTween;

	public GameObject supplyEffect;
	public Transform supplyPos;

	public float whiteEffectDelay = 0f;

	private void Awake() {
		setupSprites();
	}

	private void Update() {

		if(supplyEffect != null)
		{
			supplyEffect.transform.localPosition = supplyPos.position;
		}
	}
	private void setupExtraParticle() {
		destroyExtraEffect();
	}

	private void destroyExtraEffect() {
		if(supplyEffect != null) {
			Destroy(supplyEffect);
			supplyEffect = null;
		}
	}

	void setupSprites () {
		layer = new tk2dSprite[layerCount];
		layerSpriteAnimator=new tk2dSpriteAnimator[layerCount];
		for(int i = 0; i < layerCount; i++) {
			string layerName = string.Format("layer{0}", i + 1);
			Transform layerTransform = transform.Find(layerName);
			layer[i] = layerTransform.GetComponent<tk2dSprite>();
			layerSpriteAnimator[i]=layerTransform.GetComponent<tk2dSpriteAnimator>();
			// Each layer animator reports to onAnimationComplete, which turns a finished PASSING
			// clip back into the idle loop.
			layerSpriteAnimator[i].AnimationCompleted+=onAnimationComplete;

		}

		drawHelper=transform.Find("hitLayer").GetComponent<tk2dSprite>();
		spaceTile = transform.Find("spaceLayer").GetComponent<tk2dSprite>();

		lastbonusWhiteEffect = transform.Find("lastbonusLayer").GetComponent<tk2dSprite>();


		// BlockFlash Effect
		Tweener tween = DOTween.ToAlpha( 
			() => drawHelper.color, 
			x => drawHelper.color = x, 
			0.0f, 0.8f);
		// Loops forever in yoyo mode: alpha goes to 0 over 0.8 seconds and back, so the overlay
		// blinks whenever showHitLayer or showSpaceLayer turns it on.
		tween.SetLoops(-1, LoopType.Yoyo);

		Tweener tween1 = DOTween.ToAlpha( 
			() => spaceTile.color, 
			x => spaceTile.color = x, 
			0.0f, 0.8f);
		tween1.SetLoops(-1, LoopType.Yoyo);

		// The base sprite is on this tile's own object, so when makeEmptyTile deactivates it, the
		// whole tile object is deactivated.
		baseSprite = GetComponent<tk2dSprite>();
		spriteAnimator = GetComponent<tk2dSpriteAnimator>();

		showOffAllLayer();
	}

	public void showOffAllLayer ()
	{
		for(int i = 0; i < layerCount; ++i) {
			layer[i].gameObject.SetActive(false);
		}
	}

	public void PlayWhiteEffect()
	{
		lastbonusWhiteEffect.gameObject.SetActive(true);

		// Starts fully transparent. After whiteEffectDelay it fades in over 0.25 seconds, then the
		// completion handler fades it out over another 0.25 seconds. The object stays active
		// afterwards.
		lastbonusWhiteEffect.color = new Color(1,1,1,0);

		Tweener tween1 = DOTween.ToAlpha( 
			() => lastbonusWhiteEffect.color, 
			x => lastbonusWhiteEffect.color = x, 
			1f, 0.25f);
		tween1.SetDelay(whiteEffectDelay);
		tween1.onComplete = delegate() {
			
			Tweener tween2 = DOTween.ToAlpha( 
				() => lastbonusWhiteEffect.color, 
				x => lastbonusWhiteEffect.color = x, 
				0f, 0.25f);
		};

	}

	public void makeEmptyTile() {
		showOffAllLayer();
		baseSprite.gameObject.SetActive(false);
	}

	public void setSprite(TileType tileType) {

		// Every call hides all layers first. Types without their own case, such as TriggerAlways,
		// leave the base sprite as it was.
		showOffAllLayer();

		switch(tileType){
		case TileType.CrystalTile:
			baseSprite.gameObject.SetActive(true);

			layer[0].SetSprite("tile_not_drawing");
			layer[0].gameObject.SetActive(true); 

			break;
		case TileType.ConveyUpTile:
		case TileType.ConveyDownTile:
		case TileType.ConveyLeftTile:
		case TileType.ConveyRightTile:
		case TileType.StopTile:
			baseSprite.gameObject.SetActive(true);
			layer[0].SetSprite("tile_not_drawing");
			layer[0].gameObject.SetActive(true);

			break;

		case TileType.BlackHole:
			baseSprite.gameObject.SetActive(true);
			layer[0].SetSprite("tile_not_drawing");
			layer[0].gameObject.SetActive(true);

			break;
		case TileType.PassingDown:
			baseSprite.gameObject.SetActive(true);
			layer[0].SetSprite("tile_not_drawing");
			layer[0].gameObject.SetActive(true);

			layerSpriteAnimator[0].Play("Passing_Idle");

			layer[0].SortingOrder=100;
			break;

		case TileType.TriggerBurst:
			baseSprite.gameObject.SetActive(true);
			// Trigger tiles show the yellow falling-style arrow effect at 80% scale.
			showTopSupplyArrow(true,0.8f);
			break;
			
		case TileType.TriggerAlways:
			break;

		default:
			break;

		}
	}

	public void showTopSupplyArrow(bool b_Fall = false, float ratio = 1f) {

		// The effect is placed at this child's world position, and Update keeps copying that
		// position for as long as supplyEffect is set.
		supplyPos = transform.Find("SupplyArrowT");
		if(b_Fall == true)
		{
			supplyEffect = EffectHelper.instantiateEffect ("Input_Yellowup_UI");
			supplyEffect.transform.localPosition = supplyPos.position;
			supplyEffect.transform.localScale = new Vector3(ratio,ratio,ratio);
		}
		else
		{
			supplyEffect = EffectHelper.instantiateEffect ("Input_up_UI");
			supplyEffect.transform.localPosition = supplyPos.position;
			supplyEffect.transform.localScale = new Vector3(ratio,ratio,ratio);
		}
	}

	public void showBottomSupplyArrow() {

		supplyPos = transform.Find("SupplyArrowB");

		supplyEffect = EffectHelper.instantiateEffect ("Input_down_UI");
		supplyEffect.transform.position = supplyPos.position;
	}

	public void PlayMove(Vector3 toPos, float tm ) {

		if(currentTween != null)
		{
			// A running move is completed first, so the tile jumps to its earlier target before
			// the new tween starts. The new tween snaps to whole units.
			currentTween.Complete(true);
			currentTween = null;
		}
		

		currentTween = transform.DOMove(toPos, tm, true);

	}

	public void playPassingAnimation() {
		layerSpriteAnimator[0].Play("PASSING");
	}

	/// <summary>
	/// clip is checked for null before its name is read.
	/// </summary>
	void onAnimationComplete (tk2dSpriteAnimator spriteAnimator, tk2dSpriteAnimationClip clip) {
		if(clip == null)
			return;

		if(clip.name == "PASSING")
		{
			spriteAnimator.Play("Passing_Idle");
		}

	}

	public void showHitLayer(bool show)
	{
		drawHelper.gameObject.SetActive (show);
	}
	public void showSpaceLayer(bool show)
	{
		spaceTile.gameObject.SetActive (show);
	}


}

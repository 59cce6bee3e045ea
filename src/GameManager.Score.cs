/*
 * Scores burst blocks, plays the in-game feedback for them, handles touch-down input on the board,
 * and reports stage results to the server. BurstGem is the hub: it filters the burst by sequence
 * type and block state, applies per-kind damage or conversion, and only for blocks that really
 * break calls the mission, star, score and effect helpers in turn before clearing the cell.
 * Random-box rewards run as coroutines that update statistics at once and refresh the score or
 * turn UI when a DOTween flight finishes. onTouchDown gates input by game state before starting a
 * draw or an item action. sendStageEnd and showEndUI send the result packet and lay out the clear
 * screen from the server reply.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;
using System;

public partial class GameManager : MonoBehaviour {

	/// <summary>
	/// Breaks the block at cell (x, y) for burst sequence seq; many kinds take damage or change
	/// form instead of breaking, and only a full break reaches scoring and the cell clear at the
	/// end.
	/// </summary>
	public void BurstGem(int x, int y, EN_BSTSQ seq) {
		if(!board.ValidIndex(x, y)) return;
		CellInfo cell = board.cells[x, y];
		Block block = cell.block;
		// NONE and TARGTING clear the cell at once and skip all scoring; only NONE plays the
		// block's Burst visual first.
		switch (seq) {
			case EN_BSTSQ.NONE:
				if((bool)block)block.Burst();
				board.cells[x, y].setBlock(null);
				return;
			case EN_BSTSQ.TARGTING:
				board.cells[x, y].setBlock(null);
				return;
		}
		if (block == null) return;
		// A chained block is not broken: the hit frees the cell's stuck flag and the block stays.
		if (block.getChainStat() > 0) {
			cell.stuck = false;
			return;
		}
		// An iced block absorbs the hit with no change.
		if (block.getIceStat() > 0) {
			return;
		}
		string resultcode = null;
		EN_DOL dolKind = board.cells[x, y].dolKind;
		switch (dolKind) {
			case EN_DOL.KEYBOX:
				statistics.addGainKeyBoxCount(1);
				break;
			// A random box stops its idle tweens and selection look before its reward is rolled.
			case EN_DOL.RANDOMBOX:
				((TweenRotation)block.GetComponent<TweenRotation>()).enabled = false;
				((TweenScale)block.GetComponent<TweenScale>()).enabled = false;
				setFrontLayer(block.gameObject, false);
				block.showSelectImg(false);
				// The heart flag is raised once a heart has already come from a random box this
				// game or the user holds more than 4 hearts, and is passed to the reward lookup; a
				// null result skips the reward but the box still breaks.
				bool _hearReward = false;
				if(statistics.GainHeartByRandomBox >= 1) _hearReward = true;
				if(GlobalDataManager.UserData.userHeart > 4) _hearReward = true;
				RandomBoxData myRandomBoxData = MasterData.instance.getRandomBoxType(_hearReward);
				if (myRandomBoxData == null) break;
				resultcode = myRandomBoxData.resultcode;
				block.destroyExtraEffect();
				// Explosive rewards turn the cell into a firm bomb of the matching kind and return
				// without scoring; the cell is broken at once only when the cell at y - 1 is not
				// firm.
				if(resultcode == "EXPLO_CUBE") {
					board.cells[x, y].setBlockType(EN_DOL.BOMB_CUBE);
					board.cells[x, y].block.SetFirm(FirmType.firm);
					if(!board.IsDolFirm(x, y - 1)) board.BreakCell(x, y);
					return;
				} else if(resultcode == "EXPLO_SUPER") {
					board.cells[x, y].setBlockType(EN_DOL.BOMB_SUPER);
					board.cells[x, y].block.SetFirm(FirmType.firm);
					if(!board.IsDolFirm(x, y - 1)) board.BreakCell(x, y);
					return;
				} else if(resultcode == "EXPLO_METEOR") {
					board.cells[x, y].setBlockType(EN_DOL.BOMB_THREEVERT);
					board.cells[x, y].block.SetFirm(FirmType.firm);
					if(!board.IsDolFirm(x, y - 1)) board.BreakCell(x, y);
					return;
				} else if(resultcode == "SCORE") {
					int addScore = myRandomBoxData.resultcount;
					StartCoroutine(showAddScore(x, y, addScore));	
				} else if(resultcode == "ADDTURN") {
					int addTurn = myRandomBoxData.resultcount;
					StartCoroutine(showAddTurn(x, y, addTurn));
				} else if(resultcode == "HEART") {
					int addHeart = myRandomBoxData.resultcount;
					Transform HeartBoxParticle = EffectHelper.instantiateEffect("Character_heartbox_pop").transform;
					Singleton<SoundManager>.instance.PlaySound("game_score_plus");
					setGainText(HeartBoxParticle, addHeart);
					HeartBoxParticle.localPosition = Board.idxToPosition((int)x,(int)y);
					statistics.addHeartByRandomBox(addHeart);
				} else if(resultcode == "COIN") {
					int addCoin = myRandomBoxData.resultcount;
					Transform CoinBoxParticle = EffectHelper.instantiateEffect("Character_coinbox_pop").transform;
					Singleton<SoundManager>.instance.PlaySound("game_score_plus");
					setGainText(CoinBoxParticle, addCoin);
					CoinBoxParticle.localPosition = Board.idxToPosition((int)x,(int)y);
					statistics.addGainCoin(addCoin);
				}
				break;
			case EN_DOL.COIN_BOX:
				// The coin value is read from the master start table as text; int.Parse throws if
				// it is not a whole number.
				statistics.addGainCoin(int.Parse(MasterData.instance.startTable["coinblock_value"].startvalue));
				break;
			case EN_DOL.BONUS:
				break;
			case EN_DOL.THUNDER:
				// Thunder positions are queued in mThunderBlocks for later handling; the block
				// itself still breaks below.
				mThunderBlocks.Add(new Vector2(x, y));
				break;
			case EN_DOL.JUNK:
				// When the nuclear flag is set the hit plays the effect and goes on to break;
				// otherwise any non-splash hit deals 1 damage, and a true result from dealDamage
				// stops the break and keeps the block.
				if(flagNuclearBurst) {
					processBurstEffect(seq, block, x, y);
				} else if (seq != EN_BSTSQ.SPLASH)	{
					if (block.dealDamage(1)) return;
				}
				break;
			case EN_DOL.CRACKER_RED:
			case EN_DOL.CRACKER_BLUE:
				if(flagNuclearBurst) {
					// Crackers hit by any non-splash sequence become a bomb through addBomb and
					// return; a splash hit without the nuclear flag deals 1 damage and breaks in
					// either case.
					if (seq != EN_BSTSQ.SPLASH)	{
						addBomb(x, y, dolKind);
						return;
					}
				} else {
					if (seq != EN_BSTSQ.SPLASH)	{
						addBomb(x, y, dolKind);
						return;
					}
					if (block.dealDamage(1)) break;
				}
				break;
			case EN_DOL.NUCLEAR:
				break;
			case EN_DOL.MUSICNOTE:
				if(flagNuclearBurst) {
					processBurstEffect(seq, block, x, y);
				} else if (seq != EN_BSTSQ.SPLASH)	{
					if (block.dealDamage(1)) return;
				}				
				break;
			case EN_DOL.BAC1:
			case EN_DOL.BAC2:
			case EN_DOL.BAC3:
			case EN_DOL.BAC4:
			case EN_DOL.BAC5:
				if(flagNuclearBurst) {
					processBurstEffect(seq, block, x, y);
				} else {
					if (seq != EN_BSTSQ.SPLASH)	{
						// WAVE deals 2 damage and other non-splash sequences 1; splash does
						// nothing to these kinds unless the nuclear flag is set.
						int damage = seq == EN_BSTSQ.WAVE ? 2 : 1;
						if (block.dealDamage(damage)) return;
					}
				}
				break;
			case EN_DOL.BAC1_ARM:
			case EN_DOL.BAC2_ARM:
			case EN_DOL.BAC3_ARM:
			case EN_DOL.BAC4_ARM:
			case EN_DOL.BAC5_ARM:
				// Armored kinds lose armor only to SPLASH or WAVE; every other sequence leaves
				// them untouched.
				if (seq != EN_BSTSQ.SPLASH)	{
					if (seq != EN_BSTSQ.WAVE) return;
				}
				// The armored kind found k places after BAC1_ARM becomes the kind k places after
				// BAC1, and the block's armor is removed; the block is not broken by this hit.
				board.cells[x, y].dolKind = (EN_DOL)(EN_DOL.BAC1 + ((int)board.cells[x, y].dolKind - (int)EN_DOL.BAC1_ARM));
				block.RemoveArmor(board.cells[x, y].dolKind);
				return;
			case EN_DOL.BAC_MV:
			case EN_DOL.BAC_PD:
				if(flagNuclearBurst) {
					processBurstEffect(seq, block, x, y);
				} else {
					if (seq != EN_BSTSQ.SPLASH)	{
						int damage = seq == EN_BSTSQ.WAVE ? 2 : 1;
						if (block.dealDamage(damage)) return;
					}
				}
				break;
			case EN_DOL.BAC_MV_ARM:
			case EN_DOL.BAC_PD_ARM:
				// These armored kinds lose armor to SPLASH only, mapped by the same offset from
				// BAC_MV_ARM to BAC_MV.
				if(seq != EN_BSTSQ.SPLASH) return;
				board.cells[x, y].dolKind = (EN_DOL)(EN_DOL.BAC_MV + ((int)board.cells[x, y].dolKind - (int)EN_DOL.BAC_MV_ARM));
				block.RemoveArmor(board.cells[x, y].dolKind);
				return;
			case EN_DOL.BOSS1:
			case EN_DOL.BOSS2:
			case EN_DOL.BOSS3:
			case EN_DOL.BOSS4:
			case EN_DOL.BOSS5:
			case EN_DOL.BOSS6:
				if(flagNuclearBurst) {
					processBurstEffect(seq, block, x, y);
				} else {
					// Bosses take 10 damage from SPLASH, 5 from WAVE and 1 from others;
					// computeMissionCountByBlockBurst counts the same numbers toward a boss goal.
					if(seq == EN_BSTSQ.SPLASH) {
						if (block.dealDamage(10)) return;
					}else {
						int damage = seq == EN_BSTSQ.WAVE ? 5 : 1;
						if (block.dealDamage(damage)) return;
					}
				}
				break;
			case EN_DOL.TITANIUM:
				if(flagNuclearBurst) {
					processBurstEffect(seq, block, x, y);
				} else if (seq != EN_BSTSQ.SPLASH)	{
					if(block.dealDamage()) return;
				}
				break;
			case EN_DOL.NEUTRON:
				// A neutron breaks only when its cell sits on a BLACKHOLE subtype.
				if(board.cells[x,y].subType != EN_SUB.BLACKHOLE) return;
				break;
			case EN_DOL.URANIUM:
				// Uranium breaks only from a splash.
				if(seq != EN_BSTSQ.SPLASH) return;
				break;
			case EN_DOL.PRODUCING:
				producingCnt++;
				break;
			case EN_DOL.METEOR:
				// A meteor is cleared without sound, score or effect.
				board.cells[x, y].setBlock(null);
				return;
			default:
				break;
		}
		// The crush sound plays for splash breaks except crackers and except while
		// lastBonusCoinTime is set.
		if(seq == EN_BSTSQ.SPLASH && !lastBonusCoinTime && dolKind != EN_DOL.CRACKER_BLUE && dolKind != EN_DOL.CRACKER_RED)
			Singleton<SoundManager>.instance.PlaySound("game_block_crush");
		// Mission, star and score credit use the kind read before the switch, so an armor change
		// above never counts here.
		computeMissionCountByBlockBurst(goal, dolKind, seq);
		computeStarPoint(dolKind);
		computeDolScore(dolKind);
		processBurstEffect(seq, block, x, y);
		block.Burst();
		board.cells[x, y].setBlock(null);
	}
	/// <summary>
	/// Adds to the current mission count the amount this break is worth toward the stage goal;
	/// kinds that do not match the goal add 0.
	/// </summary>
	void computeMissionCountByBlockBurst(EN_CND goal, EN_DOL dolKind, EN_BSTSQ seq) {
		int addCount = 0;
		switch (goal) {
			case EN_CND.NEBULIUM:
				if(dolKind == EN_DOL.BONUS) addCount = 1;
				break;
			case EN_CND.BOMB:
				if(dolKind.isBombDol()) addCount = 1;
				break;
			case EN_CND.MINERAL:
				if(dolKind == EN_DOL.MUSICNOTE) addCount = 1;
				break;
			case EN_CND.BACT:
				// For the bacteria goal, BAC1 to BAC5 and BAC_PD count, while BAC_MV does not.
				if((dolKind >= EN_DOL.BAC1 && dolKind <= EN_DOL.BAC5)) addCount = 1;
				if (dolKind == EN_DOL.BAC_PD) addCount = 1;
				break;
			case EN_CND.TITANIUM:
				if(dolKind == EN_DOL.TITANIUM) addCount = 1;
				break;
			case EN_CND.NEUTRON:
				if(dolKind == EN_DOL.NEUTRON) addCount = 1;
				break;
			case EN_CND.URANIUM:
				if(dolKind == EN_DOL.URANIUM) addCount = 1;
				break;
			case EN_CND.DOLS:
				// The general goal counts every kind whose value is below DOLSTART.
				if(dolKind < EN_DOL.DOLSTART) addCount = 1;
				break;
			case EN_CND.BOSS:
				if(dolKind >= EN_DOL.BOSS1 && dolKind <= EN_DOL.BOSS6) {
					if(seq == EN_BSTSQ.SPLASH) addCount = 10;
					else {
						int addDamage = seq == EN_BSTSQ.WAVE ? 5 : 1;
						addCount = addDamage;
					}
				} else if(seq == EN_BSTSQ.BOSS && (dolKind < EN_DOL.DOLSTART)) {
					addCount = 1;
				}
				break;
			default:
				addCount = 0;
				break;
		}
		statistics.addCurrentMissionCount(addCount);
	}
	/// <summary>
	/// Adds star points for five kinds only; all other kinds add none.
	/// </summary>
	void computeStarPoint(EN_DOL block) {
		switch (block) {
		case EN_DOL.TITANIUM:
			statistics.addStarPoint(10f);
			break;
		case EN_DOL.JUNK:
			statistics.addStarPoint(1f);
			break;
		case EN_DOL.MUSICNOTE:
			statistics.addStarPoint(2f);
			break;
		case EN_DOL.NEUTRON:
			statistics.addStarPoint(20f);
			break;
		case EN_DOL.BONUS:
			statistics.addStarPoint(20f);
			break;
		}
	}
	/// <summary>
	/// Adds the burst score for a kind and redraws the score label; any kind not listed scores 10.
	/// </summary>
	void computeDolScore(EN_DOL dolKind) {
		int dolScore = 0;
		switch( dolKind ) {
		case EN_DOL.BONUS: dolScore = 100; break;
		case EN_DOL.THUNDER: dolScore = 100; break;
		case EN_DOL.JUNK: dolScore = 50; break;
		case EN_DOL.NUCLEAR: dolScore = 0; break;
		case EN_DOL.BOMB_CUBE:
		case EN_DOL.BOMB_VERT :
		case EN_DOL.BOMB_HORZ :
		case EN_DOL.BOMB_SUPER :
		case EN_DOL.BOMB_THREEVERT : dolScore = 50; break;
		case EN_DOL.MUSICNOTE: dolScore = 50; break;
		case EN_DOL.BAC1 :
		case EN_DOL.BAC2 :
		case EN_DOL.BAC3 :
		case EN_DOL.BAC4 :
		case EN_DOL.BAC5 :
			// Score is five times the square of the kind's value minus 60 plus 1; for a value of
			// 62 the result is 3, so the score is 45.
			int result = ((int)dolKind - 60 + 1);
			dolScore = result * result * 5;
			break;
		case EN_DOL.BAC1_ARM :
		case EN_DOL.BAC2_ARM :
		case EN_DOL.BAC3_ARM :
		case EN_DOL.BAC4_ARM :
		case EN_DOL.BAC5_ARM :
			dolScore = 50; break;
		case EN_DOL.BAC_MV :
		case EN_DOL.BAC_PD :
			dolScore = 100; break;
		case EN_DOL.BAC_MV_ARM :
		case EN_DOL.BAC_PD_ARM : dolScore = 50; break;
		case EN_DOL.BOSS1 :
		case EN_DOL.BOSS2 :
		case EN_DOL.BOSS3 :
		case EN_DOL.BOSS4 :
		case EN_DOL.BOSS5 :
		case EN_DOL.BOSS6 : dolScore = 5000; break;
		case EN_DOL.TITANIUM : dolScore = 100; break;
		case EN_DOL.NEUTRON : dolScore = 300; break;
		case EN_DOL.URANIUM : dolScore = 500; break;
		case EN_DOL.PRODUCING : dolScore = 100; break;
		case EN_DOL.DRYICE : dolScore = 10; break;
		case EN_DOL.FEVER_F :
		case EN_DOL.FEVER_E :
		case EN_DOL.FEVER_V :
		case EN_DOL.FEVER_R : dolScore = 10; break;
		case EN_DOL.ELECTRON :  dolScore = 1; break;
		case EN_DOL.METEOR :  dolScore = 0; break;
		default :  dolScore = 10; break;
		}
		statistics.addScoreByBurstBlock(dolScore);
		refreshScoreUI();
	}
	
	/// <summary>
	/// Shows a random-box score popup, then after 0.05 s flies a particle along a random curved
	/// path to the score label over 0.8 s.
	/// </summary>
	IEnumerator showAddScore(int x, int y, int addScore) {
		Transform tempParticle = EffectHelper.instantiateEffect("Character_scorebox_pop").transform;
		Singleton<SoundManager>.instance.PlaySound("game_score_plus");
		setGainText(tempParticle, addScore);
		tempParticle.localPosition = Board.idxToPosition(x, y);
		yield return new WaitForSeconds(0.05f);
		Transform tempPointPar = EffectHelper.instantiateEffect("Particle_pluspoint01").transform;
		tempPointPar.gameObject.AddComponent<UIRotator>();
		Vector3[] scoreUIPoses = VectorHelper.GetRandomPath(tempParticle.position,scoreUI.getScoreUIPosition());
		// The score is added before the flight starts; the label only shows it when
		// addScoreComplete runs at the end.
		statistics.addScoreByCharacterBox(addScore);
		tempPointPar.DOPath(scoreUIPoses, 0.8f, PathType.CatmullRom, PathMode.Full3D).OnComplete(()=>addScoreComplete(tempPointPar.gameObject));
	} 
	
	/// <summary>
	/// Shows a turn popup with the image for 1, 2 or 3 turns; any other amount shows no image,
	/// though the turns are still added.
	/// </summary>
	IEnumerator showAddTurn(int x, int y, int addTurn) {
		Transform tempParticle = EffectHelper.instantiateEffect("Character_turnbox_pop").transform;
		Singleton<SoundManager>.instance.PlaySound("game_score_plus");
		tempParticle.localPosition = Board.idxToPosition(x, y);
		tempParticle.Find("IMG_Turn01").gameObject.SetActive(false);
		tempParticle.Find("IMG_Turn02").gameObject.SetActive(false);
		tempParticle.Find("IMG_Turn03").gameObject.SetActive(false);
		if(addTurn == 1) tempParticle.Find("IMG_Turn01").gameObject.SetActive(true);
		else if(addTurn == 2) tempParticle.Find("IMG_Turn02").gameObject.SetActive(true);
		else if(addTurn == 3) tempParticle.Find("IMG_Turn03").gameObject.SetActive(true);
		yield return new WaitForSeconds(0.05f);
		
		Transform tempPointPar = EffectHelper.instantiateEffect("Particle_pluspoint01").transform;
		tempPointPar.gameObject.AddComponent<UIRotator>();
		
		Vector3[] turnUIPoses = VectorHelper.GetRandomPath(tempParticle.position, blockUI.getTurnCountLabelPos());
			
		// Turns are credited at once; the turn label updates in addTurnComplete when the flight
		// ends.
		statistics.addRemainTurnCount(addTurn);
		tempPointPar.DOPath(turnUIPoses,0.8f,PathType.CatmullRom,PathMode.Full3D).OnComplete(()=>addTurnComplete(tempPointPar.gameObject));
	}
	
	void addScoreComplete(GameObject particle) {
		refreshScoreUI();
		Destroy(particle);
	}
	
	void addTurnComplete(GameObject particle) {
		blockUI.setTurnCount(statistics.RemainTurnCount);
		Destroy(particle);
	}
	
	/// <summary>
	/// Ends the coin flight with an explosion on the front UI layer and hides the flown object
	/// rather than destroying it.
	/// </summary>
	void coinFlyComplete(GameObject obj) {
		GameObject particle = EffectHelper.instantiateEffect("Particle_last_cha_explosion");
		setFrontUILayer(particle,true);
		obj.SetActive(false);
	}
	/// Play fx for burst event - etc block lighting, effect sound
	void processBurstEffect(EN_BSTSQ seq, Block block, int x, int y) {
		var fx = (GameObject)null;
		var fxName = (string)null;
		// The sequence picks a base effect; the block kind below may replace it.
		switch(seq) {
		case EN_BSTSQ.SPLASH :
			// b_Splashing stays true for 0.6 s after each splash, reset by a delayed UIManager
			// call.
			b_Splashing = true;
			Singleton<UIManager>.instance.DelayOperation(0.6f,()=> { b_Splashing = false; } );
			fxName = "Destroy_block_basic";
			break;
		case EN_BSTSQ.SINGLE:
			fxName = "Particle_linedestroy_light";
			break;
		case EN_BSTSQ.COLORBOMB :
			fxName = "Item_colorbomb_block_end";
			break;
		default :
			break;			
		}
		switch (block.dolKind) {
		case EN_DOL.KEYBOX:
			break;
		case EN_DOL.COIN_BOX:
			fxName = "Block_coinbox_pop";
			Singleton<SoundManager>.instance.PlaySound("game_score_plus");
			break;
		case EN_DOL.RANDOMBOX :
			break;
		case EN_DOL.BONUS :
			break;
		case EN_DOL.CRACKER_RED:
		case EN_DOL.CRACKER_BLUE:
			// Cracker effects follow the vital stat: 2 and 1 pick their own effect and any other
			// value the plain one; for a music note, vital stats other than 2 or 1 keep the
			// sequence's effect.
			if(block.getVitalStat() == 2)
				fxName = "Particle_CrackerY03_Block";
			else if(block.getVitalStat() == 1)
				fxName = "Particle_CrackerY02_Block";
			else
				fxName = "Particle_CrackerY_Block";
			break;
		case EN_DOL.MUSICNOTE:
			if(block.getVitalStat() == 2)
				fxName = "Particle_BlockNote3_crush";
			else if(block.getVitalStat() == 1)
				fxName = "Particle_BlockNote2_crush";
			break;
		default :
			break;
		}
		// No effect spawns when neither switch named one; in dimmed mode it moves to the front UI
		// layer.
		if(fxName != null) {
			fx = EffectHelper.instantiateEffect(fxName);
			fx.transform.localPosition = Board.idxToPosition(x, y);
			if(isDimmedMode()) setFrontUILayer(fx,true);
		}
		switch (block.dolKind) {
		case EN_DOL.COIN_BOX: 
			{
				// fx is set here because the COIN_BOX case always names an effect; the label shows
				// the coin value from the start table.
				setGainText(fx.transform,int.Parse(MasterData.instance.startTable["coinblock_value"].startvalue));
				// During the level-up state the coin also flies in 0.5 s to a point 50 units above
				// the character, easing in, and ends in coinFlyComplete.
				if(gameState == GameState.GS_LVLUP) {
					GameObject particle_CoinBlock = EffectHelper.instantiateEffect("Particle_last_bullet_coin_to_cha");	
					particle_CoinBlock.transform.localScale = Vector3.one;
					particle_CoinBlock.transform.localPosition = Board.idxToPosition(new Vector2(x,y));
					var pathPoint = new Vector3[]{new Vector3(character.transform.localPosition.x, character.transform.localPosition.y + 50, 0)};
					var myTween = particle_CoinBlock.transform.DOLocalPath(pathPoint,0.5f,PathType.CatmullRom,PathMode.Full3D, 10).OnComplete(()=>coinFlyComplete(particle_CoinBlock.gameObject));
					myTween.SetEase(Ease.InCirc);
				}
			} 
			break;
		}
	}
	/// <summary>
	/// Handles a touch at a world position; state checks run in order and the first match decides
	/// what the touch does.
	/// </summary>
	public void onTouchDown(Vector3 worldPosition) {

		if (shapeManager == null)return;
		if (!shapeManager.isValidTouchDown()) return;
		
		if(drawHelper != null)
		{
			drawHelper.LastTouchTime = Time.time;
			drawHelper.showOffHelper();	
		}
		// In hammer mode a touch only shows the selector over a valid cell that has a tile, then
		// returns.
		if (gameState == GameState.GS_BIGKINGHAMMER) {
			
			var idx = Board.positionToIdx(worldPosition);
			if (board.ValidIndex(idx)) {
				var tempCell = board.getCellInfo(idx);
				if(tempCell.tile == null) return;
				hammerUI.showSelect(Board.idxToPosition(idx));
			}
			return;
		}
		if (gameState == GameState.GS_THUNDER) {
			if (pause) return;
			// In thunder mode a touch with y from -418 up to but not including 370 fires the
			// thunder item; a touch outside that band falls to the state check below, which
			// rejects it.
			if (worldPosition.y >= -418f && worldPosition.y < 370f)
			{
				OperationThunder();
				bottomUI.ItemUseSuccess( "IT_CTPWR" );
				return;
			}
		} else if(gameState == GameState.GS_COLORBOMB) {
			if (pause) return;
			var idx = Board.positionToIdx(worldPosition);
			// In color-bomb mode a non-drawable cell gets the item action; a drawable one falls to
			// the state check below and is rejected.
			if(!board.AbleToDraw(idx)) {
				processItemForBlock(idx);
				return;
			}
		}

		// While the tutorial item highlight is on, touches are ignored until boosters are enabled.
		if(b_TutoIngameItemHighLight && !b_EnableProcessBooster) return;
		if (gameState != GameState.GS_READY && gameState != GameState.GS_PLAY && gameState != GameState.GS_BURST) return;
		if (gameState == GameState.GS_LVLUP || gameState == GameState.GS_END) {
			return;
		}
		
		var xyindex = Board.positionToIdx(worldPosition);
		if (!checkTutorialInputBlock(xyindex)) return;

		if (!board.AbleToDraw(xyindex)) {
			// A crystal cell with dolStat 0 shows a no-drawing X marker before the item action
			// runs.
			if(xyindex.x >= 0 && xyindex.x < IngameDefines.xSize && xyindex.y >= 0 && xyindex.y < IngameDefines.ySize && board.cells[(int)xyindex.x,(int)xyindex.y].subType == EN_SUB.CRYSTAL) {
				if((int)board.cells[(int)xyindex.x,(int)xyindex.y].dolStat == 0) {
					var visual_NoSelect = EffectHelper.getEffectPreset("Block_impossible_drawing");
					visual_NoSelect.transform.localPosition = Board.idxToPosition((int)xyindex.x,(int)xyindex.y);
					var effectX = visual_NoSelect.transform.Find("X_On").gameObject;
					effectX.SetActive(true);
				}
			}
			processItemForBlock(xyindex);
		} else {
			// With the hammer option active a drawable cell starts no draw.
			if (shapeManager.optCnst == EN_OPT.HAMMER) {
				return;
			}
			shapeManager.onDrawBegin(xyindex);
			processTutorialOnDraw();
			Singleton<SoundManager>.instance.PlaySound(getSoundFilename());
			// When processFever handles the touch, the normal draw step is skipped.
			if (processFever()) {
				return;
			}
			processDrawBlock(xyindex);
		}
	}
	public string getSoundFilename() {
		// Random.Range with int bounds returns 0 to 7, so the default branch is never taken; each
		// value maps to one note sound.
		int choiceValue = UnityEngine.Random.Range(0,8);
		switch(choiceValue) {
		case 0 :
			return "game_block_C1";
		case 1 :
			return "game_block_D";
		case 2 :
			return "game_block_E";
		case 3 :
			return "game_block_F";
		case 4 :
			return "game_block_G";
		case 5 :
			return "game_block_A";
		case 6 :
			return "game_block_B";
		case 7 :
			return "game_block_C2";
		default :
			return "game_block_C1";
		}
	}
	/// <summary>
	/// Breaks each cell in the rows from 1 up that lies at or below validTop or at or above
	/// validBtm, giving each break a fresh id from tempDolId and counting it down.
	/// </summary>
	public void OperationThunder() {
		bool ret = false;
		for (int y = 1; y < IngameDefines.ySize; y ++) {
			for (int x = 0; x < IngameDefines.xSize; x ++) {
				if ( y >= board.validBtm || y <= board.validTop)
				if (board.BreakCell(x, y, board.tempDolId--)) {
					ret = true;
					EffectHelper.instantiateEffect("Particle_castanets_idle").transform.localPosition = Board.idxToPosition(x, y);
					board.cells[x, y].block.setBlockAnimation(BlockAnimationState.BORN);
				}
			}
		}
		// The electric sound plays once, and only when at least one cell broke.
		if (ret) {
			Singleton<SoundManager>.instance.PlaySound("game_block_down_electric");
		}
	}


	/// <summary>
	/// Writes "+N" into both the number label and its shadow under the effect; a gain of 30 shows
	/// "+30".
	/// </summary>
	public void setGainText(Transform parent,int gainAmount) {
		string gainString = string.Format("+{0}", gainAmount);
		parent.Find("Panel_depth/Num_txt").GetComponent<BTLabel>().text = gainString;
		parent.Find("Panel_depth/Num_txt_shadow").GetComponent<BTLabel>().text = gainString;
	}

	/// <summary>
	/// Sends the challenge-stage result; the reply goes to action through the network manager.
	/// </summary>
	public void sendStageEndChallenge(int stopFlag, Action<ToC_Base> action) {
		ToS_challengeend packet = new ToS_challengeend();
		packet.eventTplId = GlobalDataManager.eventTplId;
		packet.stage = GlobalDataManager.mapIndex;
		packet.usedTurns = statistics.UsedTurnCount;
		packet.lineCrushes = statistics.BurstCount;
		packet.score = (int)statistics.lastScore;
		
		packet.stopFlag	= stopFlag;
		packet.causeOfFail = (int)endReason;
		packet.items = makeUsedItemList();
		
		Singleton<NetworkManager>.instance.sendPacket(packet,action);
	}	
	
	
	/// <summary>
	/// Sends the normal stage result and marks that the episode screen is entered from a game.
	/// </summary>
	public void sendStageEnd(int stopFlag, Action<ToC_Base> action) {

		Singleton<UIManager>.instance.b_EnterEpisodeFromInGame = true;
		
		ToS_stageresult packet = new ToS_stageresult();
		// Episode and stage are sent one higher than the stored user values.
		packet.episode = GlobalDataManager.UserData.userCurEpisode + 1;
		packet.stage = GlobalDataManager.UserData.userCurStage + 1;
		packet.stopFlag	= stopFlag;
		packet.missionFlag	= (gameState == GameState.GS_LVLUP) ? 1 : 0;
		// Keys are reported only for a cleared stage (level-up state) whose stopFlag is not 1;
		// otherwise 0.
		if ( gameState == GameState.GS_LVLUP && stopFlag != 1 ) 
			packet.key = statistics.GainKeyBoxCount;
		else
			packet.key = 0;
		
		packet.causeOfFail = (int)endReason;
		packet.usedTurns = statistics.UsedTurnCount;
		packet.lineCrushes = statistics.BurstCount;
		packet.score = (int)statistics.lastScore;
		packet.acqHeart = statistics.GainHeart;
		packet.acqCoin = (int)statistics.GainCoin;
		packet.skillFailCount = GlobalDataManager.skillFailCount;
		// Completed tutorials are copied into the packet and then cleared, so the next result does
		// not send them again.
		packet.tutorial = TutorialManager.showCompleteTutorials.ToList();
		TutorialManager.showCompleteTutorials.Clear();
		packet.items = makeUsedItemList();

		Singleton<NetworkManager>.instance.sendPacket(packet,action);
	}
	
	/// <summary>
	/// Turns the used-item counts into packet entries; returns null, not an empty list, when no
	/// item was used.
	/// </summary>
	public List<ItemInfo> makeUsedItemList() {
		List<ItemInfo> itemUsedList = null;
		
		foreach(var item in statistics.ItemUsed) {
			if(itemUsedList == null) itemUsedList = new List<ItemInfo>();
			var itemInfo = new ItemInfo();
			itemInfo.itemCode = item.Key;
			itemInfo.itemAmount = item.Value;
			itemUsedList.Add(itemInfo);
		}
		
		return itemUsedList;
	}
	
	void playClearFx() {
		Singleton<SoundManager>.instance.PlaySound("game_clear_fx");
	}
	
	/// <summary>
	/// Applies the server's stage result: updates the open flags, fills the clear screen on a
	/// cleared stage, and always moves to the end-UI state.
	/// </summary>
	void showEndUI(ToC_stageresult _resStageResult) {
		// The next-stage flag is taken from the reply only while it is 0; once set, it resets to 0
		// only when the first-episode flag comes back as 1.
		if (Singleton<UIManager>.instance.nextStageOpenFlag == 0) {
			Singleton<UIManager>.instance.nextStageOpenFlag = _resStageResult.nextStOpFlag;
		} else {
			if (_resStageResult.fstEpOpFlag == 1) {
				Singleton<UIManager>.instance.nextStageOpenFlag = 0;
			}
		}
		
		Singleton<UIManager>.instance.firstEpisodeOpenFlag = _resStageResult.fstEpOpFlag;
		
		if (gameState == GameState.GS_LVLUP) {
			// The clear sound is called by method name after 0.25 s, so playClearFx must keep that
			// name.
			this.Invoke("playClearFx",0.25f);
			
			TutorialManager.forceDimmed = true;
			setDimmedMode(true,false,true);
			setFrontUILayer(clearUI.gameObject, true);
	
			clearUI.FrontClearUICloseCallBack(() => {
				blurUICam.enabled = false;
				setDimmedMode(false,true,false);
			});
			clearUI.gameObject.SetActive(true);
			
	
			
			clearUI.setChaBonusScore(_resStageResult.myBuddy);
		
			clearUI.setScore(_resStageResult.score);
			clearUI.setKeyCount(statistics.GainKeyBoxCount);
			// Coins shown are the charged and free totals from the reply minus the coins held
			// before the game started.
			clearUI.setCoinPoint(_resStageResult.chargedCoin + _resStageResult.freeCoin - GlobalDataManager.beforeGameStartMyCoin);
			clearUI.setSkillBonusCoin();
			clearUI.setNextBtn();
			clearUI.setStageNum();

			// The reply's ranking replaces the stored list; a guest sees only its first entry, and
			// an empty ranking shows the no-friend view.
			if (_resStageResult.ranking.Count > 0) {
				Singleton<UIManager>.instance.list_StageRankData.Clear();
				Singleton<UIManager>.instance.list_StageRankData = _resStageResult.ranking;

				if (Singleton<UIManager>.instance.loginType == LOGINTYPE.GUEST)
				{
					clearUI.BottomFriendRank.Set_Guest(_resStageResult.ranking[0]);
				}
				else
				{
					clearUI.BottomFriendRank.Set_RankList(_resStageResult.ranking);
				}
			} else {
				clearUI.BottomFriendRank.Set_NoFriend();
			}
			
		

			StartCoroutine (clearUI.Cor_SetStar (_resStageResult.star));
			Singleton<UIManager>.instance.UpdateStageStar(GlobalDataManager.UserData.userCurStage, _resStageResult.star);
			Singleton<UIManager>.instance.lastClearStageIndex = GlobalDataManager.UserData.userCurStage;
			// lastStageData becomes the stage entry whose number is one past the stage just
			// cleared.
			foreach(var iter in Singleton<UIManager>.instance.list_StageData) {
				if(Singleton<UIManager>.instance.lastClearStageIndex + 1 == iter.stage) {
					Singleton<UIManager>.instance.lastStageData = iter;	
				}
			}
			TutorialManager.showTutorialPopup(TutorialManager.Type2AppearType.SUCCESS_OPEN,highlightObj);
		}
		ChangeGameStatus(GameState.GS_ENDUI);
	}
	
}

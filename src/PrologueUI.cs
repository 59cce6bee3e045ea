/*
 * Drives a step-by-step prologue tutorial overlay. initialize caches twelve child panels named
 * Type0 to Type11, and setTarget shows one of them and collects its numbered sub-panels. Each
 * sub-panel's caption is looked up in the string table and typed out one character at a time by a
 * coroutine. A click first completes the typing, then advances to the next sub-panel, fading the
 * old one out and firing the callback registered through onSubStepChange or onMainStepChange.
 * onTutorialStep sets highlights, drawing guides, dimming and click blocking for the current
 * tutorial step before setting its caption; initialize must run before setTarget, and setTarget
 * before any text or step call.
 */
using System;
using System.Collections;
using UnityEngine;

public class PrologueUI : MonoBehaviour {
    /// <summary>
    /// Number of prologue panels; initialize expects children Type0 through Type11, since a missing
    /// child leaves a null entry that is dereferenced right away.
    /// </summary>
    const int maxcount = 12;
    Transform[] types;
    Transform[] subTypes;
    BTLabel speech;
    UISprite textBG;
    public GameObject blockHighlight;
    public GameObject drawI2;
    public GameObject drawO4;
    public GameObject drawV3;
    public GameObject highlightEffect;
    public UISprite blockSprite;
    public UISprite dimmed;
    public UIButton bgBtn;
    public Transform[] characterTrans;
    public UIButton okayBtn;
    public BTLabel scoreBonus;

    /// <summary>
    /// Also feeds the string-table key in refreshSubTypes and picks the special cases 2, 3, 5, 8,
    /// 10 and 11 in setTarget, refreshSubTypes and setText.
    /// </summary>
    int mainStep;        // action type. eg) case 0: ...
    public int subStep;  // game object type. eg) 0: 따땀 1: 표지판 2: 버튼블럭 ...
    /// <summary>
    /// Full caption being typed; the coroutine reveals growing prefixes of it and onClick shows it
    /// whole.
    /// </summary>
    string completeText;
    /// <summary>
    /// True while TadadaCoroutine is still revealing completeText; onClick uses it to choose
    /// between completing the text and advancing.
    /// </summary>
    bool isTadada;
    /// <summary>
    /// Index of the last character revealed so far.
    /// </summary>
    int currentTadadaIdx;
    Coroutine tadadaCoroutine;
    int selectIdx = -1;
    public Transform nextIndicator;

    /// <summary>
    /// Runs once the last sub-panel of the current main step has been passed.
    /// </summary>
    System.Action mainStepChangeAction;
    /// <summary>
    /// Runs after each advance that stays inside the same main step, after the next caption has
    /// been set.
    /// </summary>
    System.Action subStepChangeAction;

    /// <summary>
    /// Caches and hides every TypeN panel; setTarget indexes this array, so this must run first.
    /// </summary>
    public void initialize() {
        types = new Transform[maxcount];
        for (int i = 0; i < maxcount; ++i) {
            var typeName = string.Format("Type{0}", i);
            types[i] = transform.Find(typeName);
            types[i].gameObject.SetActive(false);
        }
    }

    public void showBlockHighlight(bool show) {
        blockHighlight.SetActive(show);
    }

    public void showDrawI2(bool show) {
        drawI2.SetActive(show);
    }

    public void showDrawV3(bool show) {
        drawV3.SetActive(show);
    }

    public void showDrawO4(bool show) {
        drawO4.SetActive(show);
    }

    /// <summary>
    /// prologue type num.
    /// </summary>
    public void setTarget(int typeNum) {
        // Rejects indices past the last panel, e.g. 12 when there are twelve panels.
        if (types.Length <= typeNum) {
            Debug.LogError("invalid type num.");
            return;
        }

        Transform mainTypeForCurrentStage = null;

        // Shows only the chosen panel and hides every other one.
        for (int i = 0; i < types.Length; ++i) {
            if (i == typeNum) {
                mainTypeForCurrentStage = types[i];
                mainTypeForCurrentStage.gameObject.SetActive(true);
            }
            else {
                types[i].gameObject.SetActive(false);
            }
        }

        mainStep = typeNum;
        subStep = 0;
        var childCnt = mainTypeForCurrentStage.childCount;
        // Main step 10 collects one sub-panel fewer than its child count, e.g. 4 children give
        // sub-panels "0" to "2"; the remaining child is left as it is.
        if (mainStep == 10)
            childCnt--;
        subTypes = new Transform[childCnt];
        for (int i = 0; i < childCnt; ++i) {
            // Sub-panels are found by the names "0", "1", … rather than by sibling order; a
            // missing name logs an error and returns, leaving later entries null and skipping
            // refreshSubTypes.
            subTypes[i] = mainTypeForCurrentStage.Find(i.ToString());
            if (subTypes[i] == null) {
                Debug.LogError("invalid child name. subType. index : " + i);
                return;
            }

            subTypes[i].gameObject.SetActive(false);
        }

        // Shows sub-panel 0, since subStep was reset above.
        refreshSubTypes();
    }

    /// <summary>
    /// 특정 설명부분 초기화
    /// </summary>
    public void refreshSubTypes() {
        // subStep must be a valid index here; advanceStep only calls this after checking it is
        // below subTypes.Length.
        var selectedSubType = subTypes[subStep];
        selectedSubType.gameObject.SetActive(true);
        // Disables the panel's fade tween on entry; advanceStep re-enables and plays it when
        // leaving the panel.
        TweenAlpha tweenAlpha = selectedSubType.GetComponent<TweenAlpha>();
        if (tweenAlpha != null)
            tweenAlpha.enabled = false;

        var textBGTransform = selectedSubType.Find("TextBG");
        // Main step 11, sub-step 1 hides the next arrow, and setText schedules no showNext for
        // this case either.
        if (mainStep == 11 && subStep == 1)
            nextIndicator.gameObject.SetActive(false);
        // A panel without a TextBG child keeps the previous textBG and speech and gets no new
        // caption.
        if (textBGTransform != null) {
            textBG = textBGTransform.GetComponent<UISprite>();
            Color tempColor = textBG.color;
            tempColor.a = 0;
            textBG.color = tempColor;
            speech = selectedSubType.Find("TextBG/text").GetComponent<BTLabel>();
            // setText turns mainStep into a key with subStep, e.g. mainStep 3 and subStep 1 give
            // TUTORIAL_TYPE1_04_01.
            setText(mainStep);
        }
    }

    public void setText(int step) {
        // Builds the key from a one-based step and the current subStep, both zero-padded to two
        // digits; onTutorialStep passes the tutorial step enum value here instead of mainStep.
        setText(string.Format("TUTORIAL_TYPE1_{0:D2}_{1:D2}", step + 1, subStep));
    }

    public void setText(string str) {
        // An empty or missing string-table entry cancels any pending next arrow, hides it and
        // leaves the panel without typed text.
        var text = MasterData.instance.getString(str);
        if(string.IsNullOrEmpty(text)) {
            CancelInvoke("showNext");
            nextIndicator.gameObject.SetActive(false);
            return;
        }



        // textBG 는 Inspector 에서 바로 설정하려고 했지만
        // 실제 text 길이에 맞춰 resizing 할 때
        // 제대로 되지 않는 경우가 발생해
        // 코드에서 resizing 하는 부분만 추가함.
        completeText = text;

        // Turns off the label's own string-table lookup, since the text is already resolved.
        speech.usingStrTable = false;
        UILabel label = speech.GetComponent<UILabel>();

        // Assigns the full caption briefly only to measure it, then clears the label so the
        // coroutine can type it from empty.
        label.text = completeText;
        var bound = label.CalculateBounds();
        label.text = string.Empty;
        Vector3 boundSize = bound.size;

        // Scales the measured bounds by the label's local scale to get the size in its parent's
        // units.
        boundSize.x *= label.transform.localScale.x;
        boundSize.y *= label.transform.localScale.y;
        Vector3 pivotOffset = Vector3.zero;

        // The background is the text height plus 40 units of padding and the label is placed at
        // that height minus 28, e.g. text 60 high gives a background height of 100 and a label y
        // of 72.
        textBG.height = (int)boundSize.y + 40;
        var yPos = textBG.height - 28;
        // Main steps 2, 5 and 8 and the listed sub-steps of 10 and 11 schedule no next arrow;
        // every other caption schedules showNext 0.7 s later, cancelling any earlier schedule
        // first so only one is pending.
        if (mainStep == 2 || mainStep == 5 || mainStep == 8
            || (mainStep == 10 && subStep == 1) || (mainStep == 11 && subStep == 1)) {
            CancelInvoke("showNext");
        }
        else {
            CancelInvoke("showNext");
            Invoke("showNext", 0.7f);

            // The arrow sits 20 units above the background's height, offset from its centre by
            // half its width to the left plus 20, or for main step 3 to the right minus 125.
            if (mainStep == 3) {
                nextIndicator.localPosition = textBG.transform.localPosition
                    + new Vector3(textBG.width * 0.5f - 20 - 105, textBG.height + 20, 0);
            } else {
                nextIndicator.localPosition = textBG.transform.localPosition
                    + new Vector3(-textBG.width * 0.5f + 20, textBG.height + 20, 0);
            }

        }

        var textPos = label.transform.localPosition;
        label.transform.localPosition = new Vector3(textPos.x, yPos, 0);

        this.isTadada = true;
        this.currentTadadaIdx = 0;
        // The arrow is hidden when typing starts; showNext reveals it after the Invoke delay,
        // independently of whether typing has finished.
        this.nextIndicator.gameObject.SetActive(false);
        // The handle is kept so onClick can stop the typing early.
        this.tadadaCoroutine = StartCoroutine(TadadaCoroutine());
    }

    /// <summary>
    /// Shows the next arrow and restarts its alpha tween from the start; the arrow must carry a
    /// TweenAlpha.
    /// </summary>
    public void showNext() {
        nextIndicator.gameObject.SetActive(true);
        TweenAlpha ta = nextIndicator.GetComponent<TweenAlpha>();
        ta.enabled = true;
        ta.ResetToBeginning();
        ta.PlayForward();
    }

    IEnumerator TadadaCoroutine() {
        float tadadaTiming = 0.1f;
        float fadeinTiming = 0.5f;
        // Waits 0.5 s for the panel to fade in, then reveals one more character every 0.1 s with a
        // typing sound.
        yield return new WaitForSeconds(fadeinTiming);
        speech.forceFont(completeText);

        while (currentTadadaIdx < completeText.Length) {
            // Spaces are stepped over without a delay or sound, so only visible characters tick.
            if (completeText[currentTadadaIdx] == ' ') {
                ++currentTadadaIdx;
                continue;
            }

            // A bracketed tag is revealed in one tick instead of character by character, e.g. in
            // "[b]Hi" the first tick shows "[b]" and the next "[b]H".
            findTagEnd();

            speech.text = completeText.Substring(0, currentTadadaIdx + 1);
            Singleton<SoundManager>.instance.PlaySound("typing", false, 0f, true);
            yield return new WaitForSeconds(tadadaTiming);
            ++currentTadadaIdx;
        }

        // Clearing this lets the next click advance instead of completing the text.
        isTadada = false;

    }

    void findTagEnd() {
        int prevStartIdx = currentTadadaIdx;
        // Acts only on '['; if no ']' follows anywhere later in the text, the index stays put and
        // the '[' is typed as a plain character.
        if (completeText[currentTadadaIdx] == '[') {
            bool found = false;
            while (prevStartIdx + 1 < completeText.Length) {
                ++prevStartIdx;
                if (completeText[prevStartIdx] == ']') {
                    found = true;
                    break;
                }
            }

            if (found) {
                currentTadadaIdx = prevStartIdx;
            }
        }

    }

    /// <summary>
    /// Only one callback is kept; a new registration replaces the previous one.
    /// </summary>
    public void onMainStepChange(System.Action action) {
        mainStepChangeAction = action;
    }

    public void onSubStepChange(System.Action action) {
        subStepChangeAction = action;
    }

    public void onClick() {
        // A click during typing stops the coroutine and shows the whole caption at once; only a
        // later click advances.
        if (isTadada) {
            StopCoroutine(tadadaCoroutine);
            currentTadadaIdx = completeText.Length;
            isTadada = false;
            speech.text = completeText;
        }
        else {
            advanceStep();
        }
    }

    public void advanceStep() {
        // Does nothing once every sub-panel has been passed, so further clicks are ignored.
        if (subTypes.Length <= subStep)
            return;

        var curSubType = subTypes[subStep];
        // The outgoing panel fades out and is deactivated when its tween finishes; the lambda
        // captures curSubType so the right panel is hidden after subStep has moved on.
        TweenAlpha ta = subTypes[subStep].GetComponent<TweenAlpha>();
        if (ta != null) {
            ta.ResetToBeginning();
            ta.enabled = true;
            ta.PlayForward();
            ta.onFinished.Add(new EventDelegate(() => {
                curSubType.gameObject.SetActive(false);
            }));
        }

        ++subStep;
        // Passing the last sub-panel fires the main-step callback and shows nothing, e.g. with 3
        // sub-panels the third advance moves subStep to 3 and calls mainStepChangeAction.
        if (subTypes.Length <= subStep) {
            if (mainStepChangeAction != null)
                mainStepChangeAction();
            return;
        }

        // textbox fading animation 있음
        refreshSubTypes();

        if (subStepChangeAction != null)
            subStepChangeAction();
    }

    public void showHighlightEffect(bool show) {
        highlightEffect.SetActive(show);
    }
    /// <summary>
    /// Shows the sprite BlockUI maps to the given block and resizes it to the sprite's native pixel
    /// size.
    /// </summary>
    public void setBlockImg(EN_CNST block) {
        string blockImg;
        blockImg = BlockUI.getBlockSpriteName(block);
        blockSprite.spriteName = blockImg;
        blockSprite.MakePixelPerfect();
    }

    /// <summary>
    /// Enables or disables the background button without hiding it.
    /// </summary>
    public void enableClick(bool enableClick) {
        bgBtn.enabled = enableClick;
    }

    /// <summary>
    /// Sends the prologue-end packet; its response opens the gacha popup for the returned buddy and
    /// then hides this UI.
    /// </summary>
    public void onCharSelOkay() {
        ToS_prologend packet = new ToS_prologend();

        Singleton<NetworkManager>.instance.sendPacket(packet, _res =>
        {
            ToC_prologend prologResponse = _res as ToC_prologend;
            var popup = Singleton<PopupManager>.instance.Open<PopupGacha>();
            // A buddy above tier 4 plays the unique animation and any other the friend one, e.g.
            // tier 5 gives UNIQUE and tier 4 gives FRIEND.
            popup.SetGachaInfo(prologResponse.myBuddy.tierNo > 4 ? GachaAnimationType.UNIQUE : GachaAnimationType.FRIEND, prologResponse.myBuddy, false, () =>
            {
                // Runs when the gacha popup calls back: lobby music starts and the top panel
                // returns in its normal layout.
                Singleton<SoundManager>.instance.PlayBGM("bgm_lobby", true);
                Singleton<PopupManager>.instance.showTopPanel(true);
                Singleton<PopupManager>.instance.panelUITop.setPanelTopType(PanelTopType.NORMAL);
            });
            
            popup.fromPrologue = true;

            popup.b_GiftBoxReward = true;
            gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Sets up the overlay for TutorialManager.type1Step and the current subStep, then loads that
    /// step's caption; the dimmed sprite is always hidden first and the block sprite always shows
    /// the shape manager's cnst0.
    /// </summary>
    public void onTutorialStep(GameManager manager) {
        var ShapeManager = manager.shapeManager;
        var board = manager.board;
        dimmed.gameObject.SetActive(false);
        setBlockImg(ShapeManager.cnst0);
        switch (TutorialManager.type1Step) {
        case TutorialManager.Type1Step.ingameBlockFocusFirst:
            if (subStep == 0) {
                // dimmed mode는 하단 2줄을 제외한 나머지가 깜깜하게 표시되는 모드.
                manager.setDimmedMode(true, false, false);

                enableClick(true);
            }
            else if (subStep == 1) {
                manager.setDimmedMode(true, true, false);
                showBlockHighlight(true);
                showHighlightEffect(true);
                enableClick(true);
            }

            break;
        case TutorialManager.Type1Step.ingameDrawFirst:
            showBlockHighlight(true);
            showHighlightEffect(false);
            showDrawI2(true);
            // Background clicks are turned off in each draw step and back on in the following
            // explain step.
            enableClick(false);

            // Raises tiles and blocks of rows validBtm and validBtm + 1 in every column to the
            // front layer, matching the two bottom rows the dimmed mode leaves uncovered.
            for (int x = 0; x < IngameDefines.xSize; ++x) {
                var aboveCell = board.getCellInfo(x, board.validBtm + 1);
                var belowCell = board.getCellInfo(x, board.validBtm);
                if (aboveCell.tile != null)
                    manager.setFrontLayer(aboveCell.tile.gameObject, true);
                if (aboveCell.block != null)
                    manager.setFrontLayer(aboveCell.block.gameObject, true);
                if (belowCell.tile != null)
                    manager.setFrontLayer(belowCell.tile.gameObject, true);
                if (belowCell.block != null)
                    manager.setFrontLayer(belowCell.block.gameObject, true);

            }
            break;
        case TutorialManager.Type1Step.ingameExplainBurstFirst:
            showBlockHighlight(false);
            showHighlightEffect(false);
            showDrawI2(false);
            enableClick(true);
            // Board는 별도 layer에 있어서, 처리가 필요하다.
            manager.blockUI.showBlockSprite(false);
            manager.setFrontUILayer(EffectHelper.effectRoot.gameObject, true);
            manager.setFrontLayer(board.borderRoot.gameObject, true);
            // Every cell of the board is raised, together with the effect root and the border,
            // while the block sprite is hidden.
            for (int x = 0; x < IngameDefines.xSize; ++x) {
                for (int y = 0; y < IngameDefines.ySize; ++y) {
                    var cell = board.getCellInfo(x, y);
                    if (cell.tile != null)
                        manager.setFrontLayer(cell.tile.gameObject, true);
                    if (cell.block != null)
                        manager.setFrontLayer(cell.block.gameObject, true);
                }
            }
            break;
        case TutorialManager.Type1Step.ingameBlockFocusSecond:
            showBlockHighlight(true);
            showHighlightEffect(true);
            enableClick(true);

            // Same two-row raise as in the first draw step.
            for (int x = 0; x < IngameDefines.xSize; ++x) {
                var aboveCell = board.getCellInfo(x, board.validBtm + 1);
                var belowCell = board.getCellInfo(x, board.validBtm);
                if (aboveCell.tile != null)
                    manager.setFrontLayer(aboveCell.tile.gameObject, true);
                if (aboveCell.block != null)
                    manager.setFrontLayer(aboveCell.block.gameObject, true);
                if (belowCell.tile != null)
                    manager.setFrontLayer(belowCell.tile.gameObject, true);
                if (belowCell.block != null)
                    manager.setFrontLayer(belowCell.block.gameObject, true);
            }
            break;
        case TutorialManager.Type1Step.ingameDrawSecond:
            showBlockHighlight(true);
            showHighlightEffect(false);
            showDrawO4(true);
            enableClick(false);
            break;
        case TutorialManager.Type1Step.ingameExplainBurstSecond:
            showBlockHighlight(false);
            showDrawO4(false);
            enableClick(true);

            break;
        case TutorialManager.Type1Step.ingameBlockFocusThird:
            showBlockHighlight(true);
            showHighlightEffect(true);
            enableClick(true);
            break;
        case TutorialManager.Type1Step.ingameDrawThird:
            showBlockHighlight(true);
            showHighlightEffect(false);
            showDrawV3(true);
            enableClick(false);
            break;
        case TutorialManager.Type1Step.ingameExplainBurstThird:
            showBlockHighlight(false);
            enableClick(true);
            break;
        case TutorialManager.Type1Step.ingameGift:
            // Sub-step 0 locks the okay button and the character buttons; sub-step 1 unlocks them,
            // turns off the previous sub-panel's collider and stops background clicks, so only a
            // character choice and okay remain.
            if (subStep == 0) {
                okayBtn.enabled = false;
                foreach (var item in characterTrans)
                    item.GetComponent<UIButton>().enabled = false;
                showBlockHighlight(false);
                enableClick(true);
            }
            else if (subStep == 1) {
                subTypes[subStep - 1].GetComponent<BoxCollider>().enabled = false;
                okayBtn.enabled = true;
                foreach (var item in characterTrans)
                    item.GetComponent<UIButton>().enabled = true;
                showBlockHighlight(false);
                enableClick(false);
            }
            break;
        }
        // Casts the step enum to int, so the caption key follows the enum's numeric value rather
        // than mainStep.
        setText((int)TutorialManager.type1Step);
    }
    /// <summary>
    /// Advances the tutorial, then opens the start popup for the user's current stage, whose
    /// callback sets the top panel depth to 5001.
    /// </summary>
    public void onStageClick() {
        advanceStep();
        PopupGameStart.sendStagePopup(GlobalDataManager.UserData.userCurStage, null, () => {
            Singleton<PopupManager>.instance.panelUITop.SetPanelDepth(5001);
        });
    }
}

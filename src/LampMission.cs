/*
 * Runs the light-line mission: each configured lamp lights one board row, and clearing that row
 * lowers the lamp's hit points until it goes out and adds to the mission count. initLampMission
 * must run first; it sizes the per-lamp arrays and fills the pool of free rows. generateLightLine
 * and processLampMission do nothing while inactive. generateLightLine picks a weighted random free
 * row for each unlit lamp and spawns its lamp effects, while processLampMission takes the cleared
 * rows, retires spent lamps and returns their rows to the pool for the next generateLightLine
 * call.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class LampMission {
    /// <summary>
    /// Stays null unless initLampMission sees the LIGHT mission; isActive depends on that.
    /// </summary>
    OptionType[] lampTypes;

    enum LampState { noGen, Gen, Burst }
    LampState[] lampState;
    /// <summary>
    /// Row lit by each lamp, indexed in parallel with lampTypes.
    /// </summary>
    int[] lightYIdx;           

    /// <summary>
    /// Rows free of a lit lamp; a row is removed when lit and added back when its lamp goes out.
    /// </summary>
    List<int> availableLines;
    int[] lampHp;

	GameObject[] leftLamps;
	GameObject[] rightLamps;

	public bool isLightLine(int yIdx)
	{
		return lightYIdx.Contains(yIdx);
	}

	public bool isActive()
	{
        return lampTypes == null ? false : true;
	}

	public void initLampMission(Level leveldata) 
	{
		if (EnumConverter.dataToMission(leveldata.mission) == EN_CND.LIGHT)
		{
			Board board = GameManager.instance.board;
			lampTypes = new OptionType[leveldata.optionset.Length];
			lampState = new LampState[leveldata.optionset.Length];
			lightYIdx = new int[leveldata.optionset.Length];
			lampHp = new int[leveldata.optionset.Length];
			
			leftLamps = new GameObject[leveldata.optionset.Length];
			rightLamps = new GameObject[leveldata.optionset.Length];

			availableLines = new List<int>();
			// Pool covers rows mapYUnderIdx through mapYUnderIdx + mapHeight - 1; with
			// mapYUnderIdx 2 and mapHeight 5 that is rows 2 to 6.
			for (int i = board.mapYUnderIdx; i < board.mapYUnderIdx + board.mapHeight; ++i)
				availableLines.Add(i);

			for (int i = 0; i < lampTypes.Length; ++i)
			{
				lampTypes[i] = (OptionType)leveldata.optionset[i];
				lampState[i] = LampState.noGen;
			}
		}

		if (isActive())
		{
			generateLightLine(true);
		}
	}

    /// <summary>
    /// Weights rows by adding each one several times to a pick list, so a uniform pick favours rows
    /// with more copies; in episode 0 rows 0 to 3 get five copies, row 7 two, and rows 8 and above
    /// none. An empty pick list makes the indexing throw.
    /// </summary>
    int GetArrangedLightPos() {
       
        List<int> pickArr = new List<int>();
        foreach (int i in availableLines) {
            switch (i) {
                case 0:
                case 1:
                case 2:
                case 3:
                    pickArr.Add(i);
                    pickArr.Add(i);
                    pickArr.Add(i);
                    if (GlobalDataManager.UserData.userCurEpisode == 0) {
                        pickArr.Add(i);
                        pickArr.Add(i);
                    }
                    break;
                case 4:
                case 5:
                case 6:
                    pickArr.Add(i);
                    pickArr.Add(i);
                    pickArr.Add(i);
                    if (GlobalDataManager.UserData.userCurEpisode > 0) {
                        pickArr.Add(i);
                    }
                    break;
                case 7:
                    pickArr.Add(i);
                    pickArr.Add(i);
                    if (GlobalDataManager.UserData.userCurEpisode > 7) {
                        pickArr.Add(i);
                    }
                    break;
                case 8:
                    if (GlobalDataManager.UserData.userCurEpisode > 0) {
                        pickArr.Add(i);
                        pickArr.Add(i);
                    }
                    break;
                default:
                    if (GlobalDataManager.UserData.userCurEpisode > 1) {
                        pickArr.Add(i);
                    }
                    break;
            }
        }
        // The int overload of Random.Range excludes the upper bound, so every index is inside the
        // list.
        int idx = UnityEngine.Random.Range(0, pickArr.Count);
        return pickArr[idx];
    }
    public void generateLightLine(bool isFirst = false) 
	{
		if (!isActive()) return;
        
		int start = 0;
		Board board = GameManager.instance.board;

		// In episode 0 the first call places the first lamp on row 3 with one hit point, lit on
		// both sides whatever its type, and the loop then starts from the second lamp.
		if (isFirst && GlobalDataManager.UserData.userCurEpisode == 0) {			
			lightYIdx[start] = 3;
            availableLines.Remove(lightYIdx[start]);
            int startX, endX;
			board.checkStartEndX(lightYIdx[start], out startX, out endX);
			
			lampHp[start] = 1;
			TurnLeftLightOn(startX, start);
			TurnRightLightOn(endX, start);

			lampState[start] = LampState.Gen;
			start = 1;
		}

		for (int i = start; i < lampTypes.Length; ++i) {
			LampState state = lampState[i];
			// Lit lamps keep their row, while lamps that went out are placed again, so each call
			// relights every lamp in the Burst state.
			if (state == LampState.Gen)
				continue;
            
            lightYIdx[i] = GetArrangedLightPos();
            // Removing the row before the next lamp is placed keeps two lamps off the same row.
            availableLines.Remove(lightYIdx[i]);
            int startX, endX;
			board.checkStartEndX(lightYIdx[i], out startX, out endX);
			
			lampHp[i] = getLampHp(lampTypes[i]);

			// A1 and B1 get a lamp on one randomly chosen side only; every other type gets both
			// sides.
			if (lampTypes[i] != OptionType.A1 && lampTypes[i] != OptionType.B1)
			{
				TurnLeftLightOn(startX, i);
				TurnRightLightOn(endX, i);
			}
			else
			{			
				if (UnityEngine.Random.value > 0.5f)
				{
					TurnLeftLightOn(startX, i);
				}
				else
				{
					TurnRightLightOn(endX, i);
				}
			}
            
			lampState[i] = LampState.Gen;
		}
    }

    private void TurnLeftLightOn(int startX, int i)
    {
        leftLamps[i] = EffectHelper.instantiateEffect("Gimic_light_left");
        // Half a cell left of the first cell in the row, moved 5 more units left.
        var pos = Board.idxToPosition(startX - 0.5f, lightYIdx[i]);
		leftLamps[i].transform.localPosition = new Vector3(pos.x - 5f, pos.y, pos.z);
		var anim = leftLamps[i].GetComponent<Animator>();
		anim.Play("Gimic_light_on", 0, 0);
    }

    private void TurnRightLightOn(int endX, int i)
    {
        rightLamps[i] = EffectHelper.instantiateEffect("Gimic_light_right");
        // Turned 180 degrees about z, mirroring the left lamp.
        rightLamps[i].transform.localRotation = Quaternion.Euler(0, 0, 180);
        var pos = Board.idxToPosition(endX + 0.5f, lightYIdx[i]);
		rightLamps[i].transform.localPosition = new Vector3(pos.x + 4f, pos.y, pos.z);
		var anim = rightLamps[i].GetComponent<Animator>();
		anim.Play("Gimic_light_on", 0, 0);
	}

    /// <summary>
    /// Returns true when at least one lamp went out during this call.
    /// </summary>
    public bool processLampMission(System.Collections.ArrayList burstLines) 
	{
		if (!isActive()) return false;

		Board board = GameManager.instance.board;
		int cnt = burstLines.Count;
		bool isAdd = false;
		for(int i=0;i<lampTypes.Length;++i)
		{
			// ArrayList.Contains compares with Equals, so the list must hold boxed int rows for a
			// match.
			bool isBurst = burstLines.Contains(lightYIdx[i]);
			if (!isBurst)
				continue;
			if (lampState[i] != LampState.Gen)
				continue;

			// A lit row where isElecmonGExist is true takes no damage.
			if (board.isElecmonGExist(lightYIdx[i]))
				continue;

			lampHp[i]--;

			// A lamp with 2 hit points stays lit after its first cleared row and goes out on the
			// second.
			if (lampHp[i] > 0)
				continue;

			if (leftLamps[i] != null)
			{
				leftLamps[i].GetComponent<Animator>().Play("Gimic_light", 0, 0);
				// The 3-second delay lets the off animation play; the slot is cleared at once so
				// the lamp is not handled again.
				MonoBehaviour.Destroy(leftLamps[i], 3);
				leftLamps[i] = null;
			}
			if (rightLamps[i] != null)
			{
				rightLamps[i].GetComponent<Animator>().Play("Gimic_light", 0, 0);
				MonoBehaviour.Destroy(rightLamps[i], 3);
				rightLamps[i] = null;
			}

			// The row returns to the pool and the Burst state makes the next generateLightLine
			// call place this lamp again.
			availableLines.Add(lightYIdx[i]);
			lampState[i] = LampState.Burst;
			int mCnt = getMissionCount(lampTypes[i]);
			GameManager.instance.statistics.addCurrentMissionCount(mCnt);
			isAdd = true;
		}

		return isAdd;
	}

    public int getLampHp(OptionType type)
    {
        switch (type)
        {
            case OptionType.A1:
            case OptionType.A2:
            case OptionType.A3:
            case OptionType.A4:
                return 1;
            case OptionType.B1:
            case OptionType.B2:
            case OptionType.B3:
            case OptionType.B4:
                return 2;
        }
        return 1;
    }

    /// <summary>
    /// A1 to A4 and B1 to B4 give 1 to 4 in order; unlisted types fall back to 1.
    /// </summary>
    public int getMissionCount(OptionType type)
    {
        switch (type)
        {
            case OptionType.A1:
                return 1;
            case OptionType.A2:
                return 2;
            case OptionType.A3:
                return 3;
            case OptionType.A4:
                return 4;
            case OptionType.B1:
                return 1;
            case OptionType.B2:
                return 2;
            case OptionType.B3:
                return 3;
            case OptionType.B4:
                return 4;
        }
        return 1;
    }
}

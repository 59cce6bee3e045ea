/*
 * Brings every block on the board to the front layer unless the tutorial step is noNeed, and holds
 * a shared static fifteen-slot supply array.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using JsonFx.Json;

public partial class GameManager : MonoBehaviour {
public void onSupplyEndForTutorial()
{
	if (TutorialManager.type1Step != TutorialManager.Type1Step.noNeed)
	{
		for (int x = 0; x < IngameDefines.xSize; ++x)
		{
			for (int y = 0; y < IngameDefines.ySize; ++y)
			{
				CellInfo cell = board.getCellInfo(x, y);
				if (cell.block != null)
					setFrontLayer(cell.block.gameObject, true);
			}
		}
	}
}
    public static GenInfo[] currentSupply = new GenInfo[15];
}

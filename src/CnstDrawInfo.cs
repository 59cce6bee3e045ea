/*
 * Holds a block id, a constant kind and a center position as one record.
 */
using UnityEngine;

class CnstDrawInfo
{
    public int dolID;
    public EN_CNST cnstKind;
    public Vector3 centerPos;

    public CnstDrawInfo(int id, EN_CNST cnst, Vector3 center)
    {
        dolID = id;
        cnstKind = cnst;
        centerPos = center;
    }
}

/*
 * Small static helpers: console logging gated by a private flag, growing byte arrays by appending,
 * and a test of whether a block type byte counts toward a given mission type. The byte helpers
 * reallocate through Array.Resize on every call and hand the new array back through ref.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class Utils
{
    static bool logging = false;
    /// <summary>
    /// Writes nothing while logging is false, and this class never sets the flag to true.
    /// </summary>
    public static void PrintLog(string log)
    {
        if (!logging) return;

        Console.WriteLine(log);
    }
	/// <summary>
	/// Appends src after the current contents, e.g. a 3-byte dst plus a 2-byte src gives 5 bytes
	/// with src starting at index 3; each call copies the whole array.
	/// </summary>
	public static void AddRange(ref byte[] dst, byte[] src)
	{
		int si = dst.Length;
		int len = src.Length;

		Array.Resize(ref dst, si + len);
		Buffer.BlockCopy(src, 0, dst, si, len);
	}
	public static void Add(ref byte[] dst, byte src)
	{
		int si = dst.Length;

		Array.Resize(ref dst, si + 1);
		dst[si] = src;
	}

	/// <summary>
	/// The range checks rely on the BlockType values being ordered, so both ends count as matches;
	/// mission types without a case return false.
	/// </summary>
	public static bool isMissionBlock(MissionType mission, byte target)
    {
        switch (mission)
        {
            case MissionType.CollectingNormalBlock: // 1 : 일반블럭 모두 모으기 N개
                if (target >= (byte)BlockType.None && target <= (byte)BlockType.Block9)
                    return true;
                break;
            case MissionType.CollectingMusicNoteBlock: // 3 : 8분음표 블럭 N개 모으기
                if (target == (byte)BlockType.MusicNote)
                    return true;
                break;
            case MissionType.CollectingIronBlock: // 4 : 철조각 블럭 N개 모으기
                if (target == (byte)BlockType.IronPlate)
                    return true;
                break;
            case MissionType.EliminateNormalHarmoro: // 8 : 해로로 모두 없애기 N개 
                if (target >= (byte)BlockType.GrowHarmoroCDE && target <= (byte)BlockType.GrowHarmoroABCDE)
                    return true;
                break;
            case MissionType.EliminateBossHarmoro: // 7 : 보스별 해로로 10개 없애기 11~15
                if (target == (byte)BlockType.BossHarmoro)
                    return true;
                break;
            case MissionType.CollectingCDBlock: // 13 : CD블럭 모으기 N개 
                if (target == (byte)BlockType.CDBlock)
                    return true;
                break;
            case MissionType.CollectingTransparentBlock: // 15 : 투명블럭 모으기 N개
                if (target == (byte)BlockType.Transparent)
                    return true;
                break;
            case MissionType.CollectingNebuliumBlock: // 17 : 네블리움 블럭 모으기N개
                if (target == (byte)BlockType.Nebulium)
                    return true;
                break;
            case MissionType.EliminateElecmon: // 26 : 스테이지에 배치된 엘렉몬 N마리 잡기 (같은 줄에 있으면 두마리로 취급) 
                if (target >= (byte)BlockType.Elecmon_A && target <= (byte)BlockType.Elecmon_F_BOMB)
                    return true;
                break;
            default:
                break;
        }
        return false;
    }
}

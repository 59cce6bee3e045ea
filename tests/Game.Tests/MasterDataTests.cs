/*
 * Writes each database built from the data folder into a fresh persistent data path, encrypted the
 * way a download is, then runs MasterData through its load sequence against that file list and
 * checks the tables it fills. StoreDownloads returns a ServerFileList naming every stored file
 * plus one episode file that is never written. The test calls DestroySqlite, ReadSqlite,
 * loadDataFromSqlite and DestroySqlite in that order, then reads the private string table through
 * reflection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class MasterDataTests
{
	// Each .db built from data/ and written as DataDownloader writes a download: AES-encrypted with Const.pk.
	static ServerFileList StoreDownloads()
	{
		// A fresh directory per call means the later count of stored files sees only what this
		// loop writes.
		UnityHost.Reset();
		UnityHost.DataPath = DataFolder.NewDir();
		var files = new List<ServerFileList.ServerFile>();
		foreach (string plain in DataFolder.BuildDbs())
		{
			string name = Path.GetFileName(plain);
			byte[] bytes = File.ReadAllBytes(plain);
			// Encrypted over the full byte length with Const.pk, so ReadSqlite has to decrypt them
			// as it would a real download.
			File.WriteAllBytes(Path.Combine(Application.persistentDataPath, name), AES.AESEncrypt256(bytes, bytes.Length, Const.pk));
			files.Add(new ServerFileList.ServerFile { basename = name });
		}
		// Listed with no file behind it; the counts below still expect six, one per .db written.
		files.Add(new ServerFileList.ServerFile { basename = "Episode1.ep" });
		return new ServerFileList { files = files.ToArray() };
	}

	[Fact]
	public void LoadsEveryTableFromTheStoredDownloads()
	{
		ServerFileList list = StoreDownloads();
		MasterData data = MasterData.instance;
		// Cleared because the singleton may already be loaded by another test, so the later
		// isLoaded check proves this load set it.
		data.isLoaded = false;
		// A failed first try ends in DestroySqlite; the retry must still find a dictionary to fill.
		data.DestroySqlite();
		data.ReadSqlite(list);
		Assert.Equal(6, data.dic_Sqlite.Count);
		data.loadDataFromSqlite(data.dic_Sqlite);
		data.DestroySqlite();

		Assert.True(data.isLoaded);
		// DestroySqlite empties the dictionary but leaves the six encrypted files in the
		// directory.
		Assert.Empty(data.dic_Sqlite);
		Assert.Equal(6, Directory.GetFiles(Application.persistentDataPath).Length);

		Assert.Equal(7, data.charInfoData.Count);
		Assert.Equal("KY", data.GetCharInfoData("C_KY01_001").chartype);
		Assert.Equal(5, data.charGradeData.Count);
		Assert.Equal(5, data.GetCharTierDataList().Count);
		// Asked twice to check that a second read returns the same five entries.
		Assert.Equal(5, data.GetCharTierDataList().Count);
		Assert.Equal(200, data.GetCharTierData("TIER2").ex_coin);
		Assert.Equal(40, data.getMaxLv(2, 0));
		Assert.Equal(60, data.charExpData.Count);
		Assert.Equal(2, data.getLevel(150, 1));
		Assert.Equal("Extra turns", data.GetCharacterSkillString2("START_ADD_TURN"));
		Assert.Equal(2, data.getSetEffectData().Count);

		Assert.True(data.sellData["HEART_01"].purchase);
		Assert.Equal("coin", data.sellData["HEART_COIN"].pricetype);
		Assert.Equal(4, data.GetPurchaseData().Count);
		Assert.Equal("IT_MINIHAM", data.GetSellData("IT_MINIHAM").producttype);
		Assert.Equal(70, data.getPackageData("PG_FIRST_01").discountpoint);
		Assert.Equal(5, data.getPackageList("PG_CHAR_01").Count);
		Assert.Equal("HINT_01", data.GetHintData(0).hintstringkey);
		Assert.Equal(2, data.getTipData(1).Count);
		foreach (string key in new[] { "episode_maxstage", "heart_cooltime", "heart_max", "coinblock_value", "facebookloginrwd", "giftbox_gift_max", "lastbonus_point" })
			Assert.True(int.Parse(data.startTable[key].startvalue) > 0, key);
		Assert.Equal("17", data.startTable["episode_maxstage"].startvalue);

		Assert.Equal(1000, data.getGachaPriceData("G_COIN_01").sellcount);
		Assert.Equal(5, data.getGachaPriceData("G_BTBOX_05").sellcount);
		Assert.NotNull(data.getRandomBoxType(false));
		// Without hearts the other kinds keep their weights: coins are 20 of the 90 left.
		Random.InitState(7);
		var kinds = Enumerable.Range(0, 9000).Select(_ => data.getRandomBoxType(true).resulttype).ToList();
		Assert.DoesNotContain("HEART", kinds);
		Assert.InRange(kinds.Count(k => k == "COIN"), 1700, 2300);

		Assert.Equal(6, data.questData.Count);
		Assert.Equal(101, data.questData[101].questId);
		Assert.Equal(17, data.questData[103].value2);
		Assert.Equal("TUTOR_DRAW", data.getTutorialData(1).tutorcode);

		// stringTable is a private instance field, so it is read by reflection.
		var strings = (Dictionary<string, StringData>)typeof(MasterData).GetField("stringTable", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(data);
		Assert.Equal("Network error.\nPlease try again.", strings["ERROR_NETWORK"].EN);
		Assert.Equal("Chimmy", strings["C_CH01_001"].EN);
		Assert.StartsWith("[JP] ", strings["COM_OK"].JP);
	}
}

/*
 * Loads game master data from encrypted SQLite files into one shared instance and answers lookups
 * from memory. loadMasterdata runs a DataLoader. ReadSqlite then decrypts each listed .db file to
 * a temporary copy and opens it, loadDataFromSqlite copies the needed tables into the fields
 * below, and DestroySqlite closes and deletes the copies. isLoaded is set at the end of
 * loadDataFromSqlite and makes later loads skip the work. The getters read only the in-memory
 * tables, so they need a finished load; some build cached lists on first call, and the gacha draw
 * uses two weighted rolls.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;

public class MasterData
{
    /// <summary>
    /// Created on the first read of instance and then reused; nothing here resets it.
    /// </summary>
    private static MasterData _instance;

    /// <summary>
    /// Set true only by loadDataFromSqlite, after every table and the derived gacha list are
    /// filled; ReadSqlite and loadDataFromSqlite return at once while it is true.
    /// </summary>
    public bool isLoaded = false;

    public string gameDataVersion;

    /// <summary>
    /// Open databases keyed by file basename, filled by ReadSqlite and emptied by DestroySqlite.
    /// </summary>
    public Dictionary<string, Sqlite> dic_Sqlite = new Dictionary<string, Sqlite>();

    /// <summary>
    /// Upper bound on the bytes read from each encrypted file; see ReadSqlite.
    /// </summary>
    const int maxFileSize = 5 * 1048576;

    /// <summary>
    /// Paths of the decrypted copies written by ReadSqlite, kept so DestroySqlite can delete them;
    /// null until ReadSqlite first runs.
    /// </summary>
    List<string> hashNames = null;

    #region < MasterData variables >
    public Dictionary<string, SetEffectData> setEffectData;
    /// <summary>
    /// Cache built by getSetEffectData on its first non-empty pass.
    /// </summary>
    public List<SetEffectData> list_SetEffectData = new List<SetEffectData>();
    public List < TipData > tipData = new List < TipData > ();
    public List<CollectionData> list_AllDBCollection = new List<CollectionData>();
    public Dictionary<string, CharInfoData> charInfoData;
    public Dictionary<string, CharTierData > charTierData;
    /// <summary>
    /// Cache for GetCharInfoDataList, filled from charInfoData on first use.
    /// </summary>
    private List<CharInfoData> list_CharInfoData = new List<CharInfoData>();
    private List<CharTierData> list_CharTierData = new List<CharTierData>();
    public Dictionary<int, GradeData> charGradeData;
    public Dictionary<int, QuestMData> questData;
    public Dictionary<string, SkillData> charSkillData;
    public List<ExpData> charExpData;
    /// <summary>
    /// Gacha tables; characterBoxGachaInfo is the subset of gachaInfoData chosen in
    /// manipulateDatas.
    /// </summary>
    private List<GachaPriceData> gachaPriceData;
    private List<GachaInfoData> gachaInfoData;
    private List<RandomBoxData> randomBoxData;
    private List<GachaInfoData> characterBoxGachaInfo;
    public List<HintData> hintData;
    public Dictionary<string, SellData> sellData;
    public List < PackageData > packageData;
    private Dictionary<string, StringData> stringTable;
    private Dictionary<int, TutorialData> tutorialTable;
    public Dictionary<string,StartData> startTable;
    #endregion

    // Singleton
    public static MasterData instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MasterData();
            }
            return _instance;
        }
    }

    #region < Load Sqlite >
    /// <summary>
    /// Coroutine that loads everything once and then reports true through b_Success; if data is
    /// already loaded it calls b_Success(true) at once. On a time-out it opens a retry popup whose
    /// OK handler clears the loader's saved state, deletes the decrypted copies and returns to the
    /// Title scene. Any other status except done is logged and cleaned up the same way, without a
    /// popup. In both failure cases b_Success is never called.
    /// </summary>
    public IEnumerator loadMasterdata(Action<bool> b_Success)
    {
        if (!instance.isLoaded)
        {
            DataLoader loader = new DataLoader();
            // Waits for the loader to finish before its status is read.
            yield return loader.Init();

            if (loader.loadingStatus == LoadingStatus.timeOut)
            {
                PopupSystem ui = PopupManager.instance.Open<PopupSystem>();
                ui.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0, null, delegate (GameObject obj)
                {
                    loader.resetPrefs();
                    instance.DestroySqlite();

                    SceneManager.instance.ChangeScene("Title");
                });
                ui.IgnoreSetSystemText("Unstable Internet\nconnection.\nRetry?");

                yield break;
            }

            if (loader.loadingStatus != LoadingStatus.done)
            {
                Logger.LogError("loading status : " + loader.loadingStatus);

                loader.resetPrefs();
                instance.DestroySqlite();

                yield break;
            }

            // Both readers get the same server file list; ReadSqlite uses only the names ending in
            // .db.
            AssetBundleData.instance.ReadAssetBundle(loader.serverFileList);
            instance.ReadSqlite(loader.serverFileList);

            // Tables must be copied out of the open databases before DestroySqlite below closes
            // them; in the other order loadDataFromSqlite would index an empty dictionary and
            // throw.
            AssetBundleData.instance.loadDataFromAssetBundle(AssetBundleData.instance.dic_AssetBundle);
            instance.loadDataFromSqlite(instance.dic_Sqlite);
            // The decrypted database copies are deleted right after their tables are copied into
            // memory. dic_Sqlite is emptied, not dropped, so a retry can fill it again.
            instance.DestroySqlite();

            // Recorded only on a successful load.
            gameDataVersion = loader.serverFileList.gamedata_version;

            loader = null;
        }

        b_Success(true);
    }

    /// <summary>
    /// Copies fixed tables from six named databases into fields. The dictionary tables are keyed by
    /// the column named in the last argument, for example charcode for characters. A missing
    /// database name throws KeyNotFoundException from the indexer, and isLoaded stays false.
    /// set_effect_data is read from CharData.db.
    /// </summary>
    public void loadDataFromSqlite (Dictionary<string, Sqlite> sqlite)
    {
        if (isLoaded) return;

        charInfoData = sqlite["[BRIRIBEX]CharData.db"].GetTableToDictionary<string, CharInfoData>("char_info_data", "charcode");
        charTierData = sqlite["[BRIRIBEX]CharData.db"].GetTableToDictionary<string, CharTierData>("char_tier_data", "type");
        charGradeData = sqlite["[BRIRIBEX]CharData.db"].GetTableToDictionary<int, GradeData>("grade_data", "type");
        charExpData = sqlite["[BRIRIBEX]CharData.db"].GetTableToList<ExpData>("exp_data");
        charSkillData = sqlite["[BRIRIBEX]CharData.db"].GetTableToDictionary<string, SkillData>("skill_data", "skillcode");

        sellData = sqlite["[BRIRIBEX]PlayData.db"].GetTableToDictionary<string, SellData>("sell_data", "productcode");
        packageData = sqlite["[BRIRIBEX]PlayData.db"].GetTableToList<PackageData>("package_data");
        hintData = sqlite["[BRIRIBEX]PlayData.db"].GetTableToList<HintData>("hint_data");
        tipData = sqlite["[BRIRIBEX]PlayData.db"].GetTableToList < TipData >("tip_data");
        setEffectData = sqlite["[BRIRIBEX]CharData.db"].GetTableToDictionary<string, SetEffectData>("set_effect_data", "setid");

        gachaInfoData = sqlite["[BRIRIBEX]GachaData.db"].GetTableToList<GachaInfoData>("gacha_info_data");
        gachaPriceData = sqlite["[BRIRIBEX]GachaData.db"].GetTableToList<GachaPriceData>("gacha_price_data");
        randomBoxData = sqlite["[BRIRIBEX]GachaData.db"].GetTableToList<RandomBoxData>("random_box_data");

        stringTable = sqlite["[BRIRIBEX]StringData.db"].GetTableToDictionary<string, StringData>("messagekey", "StringKey");

        questData = sqlite["[BRIRIBEX]QuestData.db"].GetTableToDictionary<int, QuestMData>("episode_quest", "questid");

        tutorialTable = sqlite["[BRIRIBEX]TutorialData.db"].GetTableToDictionary<int, TutorialData>("tutorials", "tutornumber");

        startTable = sqlite["[BRIRIBEX]PlayData.db"].GetTableToDictionary<string, StartData>("start_data", "startkey");

        // Runs before isLoaded is set, so no loaded state exists without characterBoxGachaInfo.
        manipulateDatas();
        isLoaded = true;
    }

    /// <summary>
    /// Builds characterBoxGachaInfo from the gacha_info_data rows whose gachacode is G_RBOX_01, in
    /// table order; getRandomBoxType draws only from these rows. Each call starts a new list, so
    /// rows are not duplicated.
    /// </summary>
    void manipulateDatas()
    {
        characterBoxGachaInfo = new List<GachaInfoData>();
        foreach(GachaInfoData gig in gachaInfoData)
        {
            if(gig.gachacode == "G_RBOX_01") characterBoxGachaInfo.Add(gig);
        }
    }

    #region < SQLite Extensions >
    /// <summary>
    /// Decrypts every .db file in the server list into a sibling file named by the hash of its
    /// encrypted path, opens that copy, and registers it in dic_Sqlite. On any exception it closes
    /// the databases and deletes the copies recorded so far, then rethrows to the caller.
    /// </summary>
    public void ReadSqlite(ServerFileList serverFileList)
    {
        if (isLoaded) return;

        try
        {
            string[] files = null;

            if (serverFileList != null)
            {
                // Only basenames are kept; each is resolved under Application.persistentDataPath
                // below.
                files = new string[serverFileList.files.Length];

                for (int i = 0; i < serverFileList.files.Length; i++)
                {
                    var file = serverFileList.files[i];
                    files[i] = file.basename;
                }
            }

			// A new list replaces any earlier one, so paths recorded by a previous call are no
			// longer tracked for deletion.
			hashNames = new List<string>();
            foreach (string file in files)
            {
                if (file.EndsWith(".db"))
                {
                    string fileString = string.Format("{0}/{1}", Application.persistentDataPath, file);
                    // The copy's name is the decimal text of the string hash; for example, a path
                    // hashing to -12345 is written as the file "-12345" in the same folder.
                    string hashCode = fileString.GetHashCode().ToString();
                    string dbPath = string.Format("{0}/{1}", Application.persistentDataPath, hashCode);

                    int fileLength = 0;
                    // Each encrypted file is read into a fixed 5 MiB buffer (5 × 1048576 = 5242880
                    // bytes), each Read going on where the last one stopped. A file of exactly
                    // that size, or larger, fills the buffer, and the next Read call has a count
                    // of zero and returns 0, which ends the loop. Only fileLength bytes are passed
                    // on for decryption.
                    byte[] data = new byte[maxFileSize];

                    using (FileStream fs = File.Open(fileString, FileMode.Open))
                    {
                        while (true)
                        {
                            int reads = fs.Read(data, fileLength, data.Length - fileLength);
                            fileLength += reads;

                            if (reads <= 0)
                                break;
                        }
                    }

                    // Only the first fileLength bytes of the buffer are decrypted, with Const.pk.
                    byte[] outputByte = AES.AESDecrypt256(data, fileLength, Const.pk);
					// Recorded before the write, so the catch block also tries to delete a copy
					// whose write failed.
					hashNames.Add(dbPath);

                    File.WriteAllBytes(dbPath, outputByte);

                    string path = string.Format("URI=file:{0}", dbPath);
                    Sqlite sqlite = new Sqlite();
                    sqlite.OpenSqlite(path);
                    // The key is the bare basename, for example "[BRIRIBEX]CharData.db", which is
                    // what loadDataFromSqlite looks up.
                    dic_Sqlite[file] = sqlite;
                }
            }
        }
        catch(Exception e)
        {
            // Closes the databases opened and deletes the copies recorded up to the failure before
            // the exception goes on to the caller.
            DestroySqlite();
            throw e;
        }
    }

    /// <summary>
    /// Closes every open database, then deletes the decrypted files. After this, dic_Sqlite and
    /// hashNames are empty, so a second call does nothing.
    /// </summary>
    public void DestroySqlite()
    {
        if(dic_Sqlite != null)
        {
            foreach(KeyValuePair<string, Sqlite> kvPair in dic_Sqlite)
            {
                kvPair.Value.CloseSqlite();
            }
            dic_Sqlite.Clear();
        }

        if(hashNames != null)
        {
            foreach(string fileName in hashNames)
            {
                File.Delete(fileName);
            }
            hashNames.Clear();
        }
    }
    #endregion

    #endregion

    // Get MasterData

    #region < Set Effect Data >
    public List<SetEffectData> getSetEffectData()
    {
        // The first non-empty pass lists every set with active == 1 and stamps each with the tier
        // of the last character in that set, in charInfoData order; later calls return the same
        // list object. If no set is active, the list stays empty and the scan repeats on every
        // call.
        if (list_SetEffectData.Count <= 0)
        {
            foreach (KeyValuePair<string, SetEffectData> kv in setEffectData)
            {
                if(kv.Value.active == 1)
                {
                    // Writes into the shared SetEffectData object, so setEffectData shows the new
                    // tier too. Last() throws InvalidOperationException if no character has this
                    // setid.
                    kv.Value.tier = GetCharInfoDataCollection(kv.Value.setid).Last().tier;
                    list_SetEffectData.Add(kv.Value);
                }
            }
        }

        return list_SetEffectData;
    }
    #endregion

    #region < Tip Data >
    /// <summary>
    /// Returns a new list of tips unlocked by episode, in table order; a tip with episode 3 is
    /// included when currentEpisode is 3 or higher.
    /// </summary>
    public List<TipData> getTipData(int currentEpisode) {
		List<TipData> result = new List<TipData>();

		foreach(TipData td in this.tipData) {
			if(td.episode <= currentEpisode) {
				result.Add(td);
			}
		}

		return result;
	}
    #endregion

    #region < CharInfoData >
    /// <summary>
    /// After the first non-empty build, every call returns the same cached list, so a caller that
    /// changes it changes the cache.
    /// </summary>
    public List<CharInfoData> GetCharInfoDataList()
    {
        if (list_CharInfoData.Count <= 0)
        {
            foreach (KeyValuePair<string, CharInfoData> kv in charInfoData)
            {
                list_CharInfoData.Add(kv.Value);
            }
        }

        return list_CharInfoData;
    }

    /// <summary>
    /// Scans all characters; an unknown setId gives an empty list.
    /// </summary>
    public List<CharInfoData> GetCharInfoDataCollection (string setId)
    {
        List<CharInfoData> result = new List<CharInfoData>();

        foreach(CharInfoData cid in GetCharInfoDataList())
        {
            if (cid.setid == setId) result.Add(cid);
        }

        return result;
    }

    /// <summary>
    /// Returns null for an unknown code; a null code makes ContainsKey throw ArgumentNullException.
    /// </summary>
    public CharInfoData GetCharInfoData(string _characterCode)
    {
        if (charInfoData.ContainsKey(_characterCode))
        {
            return charInfoData[_characterCode];
        }
        return null;
    }

    /// <summary>
    /// Formats the label from the key skillcode + "_DESC" with the two values for break level
    /// _breakCount, each divided by 10000 into a float; a stored 2500 becomes 0.25. Break counts 0
    /// to 10 map to skill1 through skill11. Any other count, or an unknown character, leaves the
    /// label untouched.
    /// </summary>
    public void setSkillData(BTLabel _label, string _charCode, int _breakCount)
    {

        CharInfoData data = GetCharInfoData(_charCode);
        if (data != null)
        {
            switch (_breakCount)
            {
                case 0: _label.Format(data.skillcode + "_DESC", data.skill1value_1 / 10000f, data.skill1value_2 / 10000f);
                    break;
                case 1: _label.Format(data.skillcode + "_DESC", data.skill2value_1 / 10000f, data.skill2value_2 / 10000f);
                    break;
                case 2: _label.Format(data.skillcode + "_DESC", data.skill3value_1 / 10000f, data.skill3value_2 / 10000f);
                    break;
                case 3: _label.Format(data.skillcode + "_DESC", data.skill4value_1 / 10000f, data.skill4value_2 / 10000f);
                    break;
                case 4: _label.Format(data.skillcode + "_DESC", data.skill5value_1 / 10000f, data.skill5value_2 / 10000f);
                    break;
                case 5: _label.Format(data.skillcode + "_DESC", data.skill6value_1 / 10000f, data.skill6value_2 / 10000f);
                    break;
                case 6: _label.Format(data.skillcode + "_DESC", data.skill7value_1 / 10000f, data.skill7value_2 / 10000f);
                    break;
                case 7: _label.Format(data.skillcode + "_DESC", data.skill8value_1 / 10000f, data.skill8value_2 / 10000f);
                    break;
                case 8: _label.Format(data.skillcode + "_DESC", data.skill9value_1 / 10000f, data.skill9value_2 / 10000f);
                    break;
                case 9: _label.Format(data.skillcode + "_DESC", data.skill10value_1 / 10000f, data.skill10value_2 / 10000f);
                    break;
                case 10: _label.Format(data.skillcode + "_DESC", data.skill11value_1 / 10000f, data.skill11value_2 / 10000f);
                    break;
            }
        }
    }
    #endregion

    #region < CharTierData >
    public List<CharTierData> GetCharTierDataList()
    {
        // Like the character list, this is built once from charTierData.
        if (list_CharTierData.Count <= 0)
        {
            foreach (KeyValuePair<string, CharTierData> kv in charTierData)
            {
                list_CharTierData.Add(kv.Value);
            }
        }

        return list_CharTierData;
    }

    /// <summary>
    /// Compares against each row's type field in a scan rather than using the dictionary key;
    /// returns the first match or null.
    /// </summary>
    public CharTierData GetCharTierData(string _type)
    {
        foreach (KeyValuePair<string, CharTierData> kv in charTierData)
        {
            if (_type == kv.Value.type)
            {
                return kv.Value;
            }
        }

        return null;
    }

    /// <summary>
    /// Scans the values for a matching type; returns null when no grade matches.
    /// </summary>
    public GradeData GetCharGradeData(int _type)
    {
        foreach(KeyValuePair<int, GradeData> kv in charGradeData)
        {
            if(_type == kv.Value.type)
            {
                return kv.Value;
            }
        }

        return null;
    }

    #endregion

    #region < CharExpData >

    #region < Get Calculated Data >
    /// <summary>
    /// Level cap for grade _tier after _break limit breaks, computed as lmtlvl + maxlvrise ×
    /// _break. With lmtlvl 30, maxlvrise 5 and _break 2, the cap is 40. An unknown tier returns 1.
    /// </summary>
    public int getMaxLv(int _tier, int _break)
    {
        int result = 1;
        int baseMaxLvl = 0;
        int lvlRange = 0;

        foreach (KeyValuePair<int, GradeData> kv in charGradeData)
        {
            if (_tier == kv.Value.type)
            {
                baseMaxLvl = kv.Value.lmtlvl;
                lvlRange = kv.Value.maxlvrise;

                result = baseMaxLvl + (lvlRange * _break);
                return result;
            }
        }

        return result;
    }
    #endregion

    /// <summary>
    /// Returns string2 of the first skill whose skillcode matches, or null.
    /// </summary>
    public string GetCharacterSkillString2(string _skillCode)
    {
        foreach (KeyValuePair <string, SkillData> kv in charSkillData)
        {
            if (_skillCode == kv.Value.skillcode)
            {
                return kv.Value.string2;
            }
        }

        return null;
    }

    public ExpData GetCharExpData (int _lvl, string _tierNo)
    {
        return null;
    }

    #region < Get level in three kind of cases >
    /// <summary>
    /// Walks the exp table in order, treating each row's tier column as the exp needed to leave
    /// that level, and returns the lvl of the first row whose running total passes exp. With rows
    /// needing 100 and 150, exp 0–99 gives row 1's lvl and exp 100–249 gives row 2's. Exp of 250 or
    /// more returns -1. A tier outside 1–5 reads 0 from every row, so any exp of 0 or more also
    /// returns -1.
    /// </summary>
    public int getLevel (int exp, int tier)
    {
        int currentExp = 0;

        foreach (ExpData expData in charExpData)
        {
            int nextTier = getTierExpByData(expData, tier);
            if (currentExp + nextTier > exp)
                return expData.lvl;

            currentExp += nextTier;
        }

        return -1;
    }

    /// <summary>
    /// Column picker for tiers 1 to 5; any other tier gives 0.
    /// </summary>
    public int getTierExpByData(ExpData data, int tier)
    {
        int result = 0;
        switch (tier)
        {
            case 1: result = data.TIER1; break;
            case 2: result = data.TIER2; break;
            case 3: result = data.TIER3; break;
            case 4: result = data.TIER4; break;
            case 5: result = data.TIER5; break;
        }

        return result;
    }

    /// <summary>
    /// The level is 1-based, so level 1 reads charExpData[0]. Level 0, or a level above the row
    /// count, throws ArgumentOutOfRangeException.
    /// </summary>
    public int getTierExpByLevel(int level, int tier)
    {
        return getTierExpByData(charExpData[level - 1], tier);
    }

    /// <summary>
    /// Exp span of the level that exp falls in, found with the same walk as getLevel. With rows 100
    /// and 150, exp 120 gives 150. Past the end of the table it returns the last row's span instead
    /// of a marker.
    /// </summary>
    public int getTierExpByExp(int exp, int tier)
    {
        int currentExp = 0, beforeExp = 0;

        foreach (ExpData expData in charExpData)
        {
            int nextTier = getTierExpByData(expData, tier);
            if (currentExp + nextTier > exp)
                return nextTier;

            beforeExp = nextTier;
            currentExp += nextTier;
        }

        return beforeExp;
    }

    /// <summary>
    /// Total exp needed to reach level, which is the sum of the rows before it. Level 3 with rows
    /// 100 and 150 gives 250; level 1 or below gives 0. A level above the row count + 1 throws.
    /// </summary>
    public int getMinExpByLevel(int level, int tier)
    {
        int result = 0;
        for (int i = 0; i < level - 1; ++i)
        {
            ExpData data = charExpData[i];
            int value = getTierExpByData(data, tier);
            result += value;
        }

        return result;
    }

    /// <summary>
    /// Exp at the start of the level that holds exp; with rows 100 and 150, exp 120 gives 100. Past
    /// the end of the table it returns the table total.
    /// </summary>
    public int getMinExpByExp(int exp, int tier)
    {
        int result = 0;

        foreach (ExpData expData in charExpData)
        {
            int value = getTierExpByData(expData, tier);
            if (result + value > exp)
                return result;

            result += value;
        }

        return result;
    }

    /// <summary>
    /// Progress through the current level, from 0 up to just under 1; exp 120 with rows 100 and 150
    /// gives (120 − 100) / 150 ≈ 0.133. Past the end of the table min is the total and add is the
    /// last span, so the ratio can reach 1 or more.
    /// </summary>
    public float getCurrentExpRatio(int exp, int tier)
    {
        float min = getMinExpByExp(exp, tier);
        float add = getTierExpByExp(exp, tier);

        return (exp - min) / add;
    }
    #endregion

    #endregion

    #region <Gacha Info Data>
    // Get random box item by rarity. Exclude Heart rarity when value is true
    public RandomBoxData getRandomBoxType(bool exceptHeart)
    {
        // Sums the weights of eligible rows; with exceptHeart set, HEART rows add nothing.
        int totalConst = 0;// 가챠 확률 합

        for (int i = 0; i < characterBoxGachaInfo.Count; ++i)
        {
            if (exceptHeart && characterBoxGachaInfo[i].resulttype == "HEART") continue;
            totalConst += characterBoxGachaInfo[i].constant;
        }

        // The integer Range excludes its max, so result runs from 0 to totalConst − 1; with
        // totalConst 0 it returns 0.
        int result = UnityEngine.Random.Range(0, totalConst);

        //rand for heart 
        GachaInfoData reservedData = null;
        totalConst = 0;

        // Cumulative pick: with weights 70, 25 and 5, a result of 80 passes the total 70 and stops
        // at 95, choosing the second row. If no running total passes result, as when every weight
        // is 0, the last eligible row is kept.
        for (int i = 0; i < characterBoxGachaInfo.Count; ++i)
        {
            // A skipped HEART row adds no weight and never becomes reservedData, as in the sum
            // above.
            if (exceptHeart && characterBoxGachaInfo[i].resulttype == "HEART") continue;

            reservedData = characterBoxGachaInfo[i];

            totalConst += characterBoxGachaInfo[i].constant;

            if (result < totalConst)
            {
                break;
            }
        }

        // This is null only when no row is left to draw from.
        if (reservedData == null) return null;

        //filter by rarity.
        List<RandomBoxData> temps = new List<RandomBoxData>();
        totalConst = 0;
        // Second stage: the pool is every random_box_data row whose resulttype matches the first
        // pick, whatever its gachacode.
        for (int i = 0; i < randomBoxData.Count; ++i)
        {
            if (randomBoxData[i].resulttype == reservedData.resulttype)
            {
                totalConst += randomBoxData[i].constant;
                temps.Add(randomBoxData[i]);
            }
        }

        //last rand
        if (temps.Count == 0) return null;

        // Same exclusive-max roll, over the pool's weights.
        result = UnityEngine.Random.Range(0, totalConst);

        RandomBoxData rbData = null;

        //rand by die.
        totalConst = 0;
        // Same cumulative walk as above; if every pool weight is 0, the last pool entry is
        // returned.
        for (int i = 0; i < temps.Count; ++i)
        {
            rbData = temps[i];
            totalConst += temps[i].constant;

            if (result < totalConst)
            {
                break;
            }
        }

        if (rbData == null)
        {
            return null;
        }

        return rbData;
    }
    #endregion

    #region <Gacha Price Data>
    /// <summary>
    /// Returns the first row whose gachacode equals key, or null.
    /// </summary>
    public GachaPriceData getGachaPriceData(string key)
    {
        foreach(GachaPriceData datum in gachaPriceData)
        {
            if (datum.gachacode == key) return datum;
        }

        return null;
    }
    #endregion

    #region <Hint Data>
    /// <summary>
    /// Indexes by list position, not by stagenumber, so _stageNum 0 returns the first hint row; an
    /// out-of-range index throws ArgumentOutOfRangeException.
    /// </summary>
    public HintData GetHintData(int _stageNum)
    {
        return hintData[_stageNum];
    }
    #endregion

    #region <Package Data>
    /// <summary>
    /// Only active packages; any active value other than 0 counts as active.
    /// </summary>
    public List<PackageData> getPackageList ()
    {
        List<PackageData> result = new List<PackageData>();

        foreach(PackageData datum in packageData)
        {
            if (datum.active == 0) continue;
            result.Add(datum);
        }

        return result;
    }
    /// <summary>
    /// Filters by group alone, so inactive packages are included here.
    /// </summary>
    public List<PackageData> getPackageList (string group)
    {
        List<PackageData> result = new List<PackageData>();

        foreach (PackageData datum in packageData)
        {
            if (datum.pg_group != group) continue;
            result.Add(datum);
        }

        return result;
    }

    /// <summary>
    /// Returns the first package with this code, active or not, or null.
    /// </summary>
    public PackageData getPackageData(string pg_code)
    {
        foreach (PackageData datum in packageData)
        {
            if (datum.pg_code == pg_code) return datum;
        }

        return null;
    }
    #endregion

    #region <Sell Data>
    /// <summary>
    /// Writes into UIManager's shared list instead of returning one: the list is cleared first,
    /// then filled with the purchasable items of _productType in sellData order.
    /// </summary>
    public void GetListSellData(string _productType)
    {
        UIManager.instance.list_GoodsData.Clear();

        foreach (KeyValuePair<string, SellData> kv in  sellData)
        {
            if (kv.Value.purchase && _productType == kv.Value.producttype)
            {
                UIManager.instance.list_GoodsData.Add(kv.Value);
            }
        }
    }

    /// <summary>
    /// Returns the first purchasable item of the given type, not an item looked up by productcode.
    /// </summary>
    public SellData GetSellData(string _productType)
    {
        foreach (KeyValuePair<string, SellData> kv in sellData)
        {
            if (kv.Value.purchase && _productType == kv.Value.producttype)
            {
                return kv.Value;
            }
        }

        return null;
    }

    //Get purchase data. 
    public List<SellData> GetPurchaseData()
    {
        List < SellData > temps = new List<SellData>();

        foreach (KeyValuePair<string, SellData> kv in sellData)
        {
            // Matches "cash" case-sensitively, and the purchase flag must also be set.
            if(kv.Value.pricetype.Equals("cash") && kv.Value.purchase)
            {
                temps.Add(kv.Value);
            }
        }

        return temps;
    }
    #endregion

    #region <String Data>
    /// <summary>
    /// Looks up the key and returns the text column for the current locale. Returns null for a
    /// missing table, a null or unknown key, or a locale other than KR, EN, JP or TW.
    /// </summary>
    public string getString(string key)
    {
        if (stringTable == null) return null;
        if (key == null) return null;

        StringData item = null;
        bool success = stringTable.TryGetValue(key, out item);

        if (!success) return null;

        switch (Singleton<Localizer>.instance.getCurrentLocale())
        {
            case Localizer.Locale.KR: return item.KR;
            case Localizer.Locale.EN: return item.EN;
            case Localizer.Locale.JP: return item.JP;
            case Localizer.Locale.TW: return item.TW;
        }

        return null;
    }
    #endregion

    #region <TutorialData>
    /// <summary>
    /// Returns null when the id has no row.
    /// </summary>
    public TutorialData getTutorialData(int tutorId)
    {
        TutorialData result = null;

        tutorialTable.TryGetValue(tutorId, out result);

        if (result == null) return null;
        else return result;
    }
    #endregion

    /// <summary>
    /// Row of start_data, keyed by startkey in startTable; because it is nested, outside code names
    /// it MasterData.StartData.
    /// </summary>
    public class StartData
	{
		public string startkey;
		public string startvalue;
	}
}

/// <summary>
/// Row of package_data: up to three product types, each with its charge count.
/// </summary>
public class PackageData
{
	public string pg_code; //package table key
	public string billing_code_ios;
	public string billing_code_android;
	public int active; //1 : Active / 0 : Reject
	public string pg_group;
	public int discountpoint;
	public string realprice;
	public string producttype1;
	public int chargecount1;
	public string producttype2;
	public int chargecount2;
	public string producttype3;
	public int chargecount3;
}

//캐릭터 정보
public class CharInfoData
{
    /// <summary>
    /// Key of charInfoData.
    /// </summary>
    public string charcode;
	public int tier;
	public string charname;
	public string chartype;
	public int active;
    public int gacha;
    public string setid;
    public string skillname;
    public string skillcode;
	public int skillprobvalue;
    public int skillprobstep;
    public int skillvalue_1;
    public int skillvalue_2;
    /// <summary>
    /// The pairs skill1 to skill11 are read by setSkillData for break counts 0 to 10 and scaled by
    /// 1/10000.
    /// </summary>
    public int skill1value_1;
    public int skill1value_2;
    public int skill2value_1;
    public int skill2value_2;
    public int skill3value_1;
    public int skill3value_2;
    public int skill4value_1;
    public int skill4value_2;
    public int skill5value_1;
    public int skill5value_2;
    public int skill6value_1;
    public int skill6value_2;
    public int skill7value_1;
    public int skill7value_2;
    public int skill8value_1;
    public int skill8value_2;
    public int skill9value_1;
    public int skill9value_2;
    public int skill10value_1;
    public int skill10value_2;
    public int skill11value_1;
    public int skill11value_2;

    
    /// <summary>
    /// Matches on the exact charcode, not on chartype.
    /// </summary>
    public bool isCoinSkill()
    {
        return charcode == "bonus_coin";
    }

    public bool isScoreSkill()
    {
        return charcode == "bonus_score";
    }

    /// <summary>
    /// Maps a two-letter chartype to the string key of the main character's name; an unknown type
    /// gives an empty string.
    /// </summary>
    public string getMainCharName()
    {
        string result = string.Empty;

        switch (chartype)
        {
            case "RJ": result = "COM_RJ"; break;
            case "CH": result = "COM_CHIMMY"; break;
            case "CK": result = "COM_COOKY"; break;
            case "TT": result = "COM_TATA"; break;
            case "SK": result = "COM_SHOOKY"; break;
            case "MA": result = "COM_MANG"; break;
            case "KY": result = "COM_KOYA"; break;
        }

        return result;
    }
}


/// <summary>
/// Row of char_tier_data, keyed by type.
/// </summary>
public class CharTierData
{
	public string type;
	public int matchbonus;
	public int up_starpoint;
	public int ex_starpoint;
	public int ex_coin;
}

//캐릭터 등급별 최대 레벨
public class GradeData
{
	/// <summary>
	/// Grade number matched by getMaxLv and GetCharGradeData.
	/// </summary>
	public int type;
	public int lmtlvl;
	public int basicbonus;
	public int lvlupbonus;
	public int getexp;
	public int getcoin;
    public int limitcount;
    /// <summary>
    /// Cap increase per break, used by getMaxLv.
    /// </summary>
    public int maxlvrise;
    public int reqgradeupcoin;

    public int maxlvcoin_1;
    public int maxlvcoin_2;
    public int maxlvcoin_3;
    public int maxlvcoin_4;
    public int maxlvcoin_5;
    public int maxlvcoin_6;
    public int maxlvcoin_7;
    public int maxlvcoin_8;
    public int maxlvcoin_9;
    public int maxlvcoin_10;

    // for ease of development 
    public int GetBreakCost(int tier)
    {
        // Returns maxlvcoin_1 to maxlvcoin_10 by the number passed, and 0 for any other number.
        switch(tier)
        {
            case 1 : return maxlvcoin_1;
            case 2 : return maxlvcoin_2;
            case 3 : return maxlvcoin_3;
            case 4 : return maxlvcoin_4;
            case 5 : return maxlvcoin_5;
            case 6: return maxlvcoin_6;
            case 7 : return maxlvcoin_7;
            case 8 : return maxlvcoin_8;
            case 9 : return maxlvcoin_9;
            case 10 : return maxlvcoin_10;
            default: return 0;
        }
    }
}

//캐릭터 경험치 테이블 정보
public class ExpData
{
	/// <summary>
	/// getTierExpByLevel and getMinExpByLevel index rows by position (level − 1), while getLevel
	/// returns this field, so the two agree only when row n holds lvl n.
	/// </summary>
	public int lvl;
    /// <summary>
    /// Exp needed to leave this level at each tier, picked by getTierExpByData.
    /// </summary>
    public int TIER1;
    public int TIER2;
    public int TIER3;
    public int TIER4;
    public int TIER5;
}
public class SkillData
{
	public string skillcode;
	public string string1;
	public string string2;
}
/// <summary>
/// Prize candidate in the second draw stage; constant is its weight within its resulttype.
/// </summary>
public class RandomBoxData
{
	public string gachacode;
	public string resulttype;
	public string resultcode;
	public int resultcount;
    public int constant;

}
/// <summary>
/// First-stage row; constant is the weight of drawing this resulttype.
/// </summary>
public class GachaInfoData
{
	public string gachacode;
	public string resulttype;
	public int constant;
}
public class GachaPriceData
{
	public string gachacode;
	public string selltype;
	public int sellcount;
}
public class SetEffectData
{
	public string setid;
	public string setname;
	public int active;
	public string stringkey;
	public string skillcode;
    public int seteffectvalue_1;
    public int seteffectvalue_2;
    /// <summary>
    /// getSetEffectData overwrites this for active sets.
    /// </summary>
    public int tier;
    public string seteffectcode;
}

/// <summary>
/// One text row per key, with one column per locale, read by getString.
/// </summary>
public class StringData
{
	public string StringKey;
	public string KR;
	public string EN;
	public string JP;
    public string TW;
}
//상품 정보
public class GoodsData
{
	public string goodsType;
	public string desc;
}
/// <summary>
/// Every sell-data method requires purchase to be set.
/// </summary>
public class SellData
{
	public string productcode;
	public string producttype;
	public int chargecount;
	public int freecount;
	public string billing_code_ios;
	public string billing_code_android;
	public string pricetype;
	public int price;
    public string price_dollar;
    public bool event_reward;
    public bool purchase;
    public string productname;
    public string productdesc;
    public int bonuspoint;
}

/// <summary>
/// GetHintData returns rows by list position, not by stagenumber.
/// </summary>
public class HintData
{
	public int stagenumber;
	public string hintstringkey;
	public string image;

}

/// <summary>
/// episode is the first episode in which getTipData shows the tip.
/// </summary>
public class TipData {
	public string tipcode;
	public int episode;
}

/// <summary>
/// Keyed by tutornumber in tutorialTable.
/// </summary>
public class TutorialData
{
    public int tutornumber;
    public string tutorcode;
    public string windowtype;
    public string appeartype;
    public string hilightobject;
    public string rewardtype;
    public string rewardcode;
    public int rewardcount;
}
/// <summary>
/// Row of episode_quest; questData is keyed by its questid column.
/// </summary>
public class QuestMData {
	public int questId;
	public int value2;
	public string icon;
}

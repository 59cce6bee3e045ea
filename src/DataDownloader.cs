/*
 * Fetches a JSON file list (info.json) from either the streaming assets folder or a server URL,
 * then copies or downloads each listed file into Application.persistentDataPath, reporting
 * progress to a PopupTitle found on the TitleManager object. Each step writes its outcome to
 * loadingStatus, and callers check that field after yielding to decide whether to continue, so the
 * order of status assignments is what carries failures upward. Server files are skipped when the
 * hash stored in PlayerPrefs matches the listed gitsha and the file exists. Each download is
 * checked against a git-style blob hash before it is written, and local files not named in the
 * list are deleted first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using JsonFx.Json;
using System.IO;
using UnityEngine;

/// <summary>
/// JsonReader fills this shape from info.json, matching field names to the JSON keys.
/// </summary>
public class ServerFileList
{
	public class ServerFile
	{
		/// <summary>
		/// For asset files, origin minus its first 14 characters gives both the relative save path
		/// and the PlayerPrefs key.
		/// </summary>
		public string origin;
		public string basename;
		/// <summary>
		/// Compared with the SHA-1 that CompleteDownload computes, and stored in PlayerPrefs after
		/// a successful write.
		/// </summary>
		public string gitsha;
		public string filePath;
		/// <summary>
		/// Goes into the hash header, so it must equal the downloaded length for the hash check to
		/// pass.
		/// </summary>
		public int size;
		public string cdnUrl;
	}

	public ServerFile[] files;
	public string gamedata_version;
	public string asset_version;
}
public class DataLoader
{
	/// <summary>
	/// Timeout value passed to every TinyWWW call.
	/// </summary>
	private const int timeout = 60;
	/// <summary>
	/// Prefix of the PlayerPrefs keys that hold the last written hash of each file.
	/// </summary>
	public const string masterDataPlayerPrefKey = "MDB_";
	public string infoFile = "info.json";
	public ServerFileList serverFileList;

	public LoadingStatus loadingStatus;
	public bool usingLocalDB = false;

	public const float m_DownCheckTime = 600f;
	/// <summary>
	/// Reset to zero at the start of each server download pass.
	/// </summary>
	public static float m_DownloadTime;
	public static bool m_IsOpenDownCheck;

	public DataLoader()
	{
	}

	public IEnumerator Init()
	{
		// Only a loader still in readyForLoad starts; any other status makes Init return without
		// loading, so a second call does nothing.
		if (loadingStatus != LoadingStatus.readyForLoad)
		{
			yield break;
		}
		yield return StartLoad();
	}

	private void OnApplicationQuit()
	{
		MasterData.instance.DestroySqlite();
	}

	public void resetPrefs()
	{
		// Deleting these keys makes the next server pass read First for each file and download it
		// again.
		foreach (KeyValuePair<string, Sqlite> sqlite in MasterData.instance.dic_Sqlite)
		{
			string key = DataLoader.masterDataPlayerPrefKey + sqlite.Key;
			PlayerPrefs.DeleteKey(key);
		}

		foreach (KeyValuePair<string, AssetBundle> assetBundle in AssetBundleData.instance.dic_AssetBundle)
		{
			string key = DataLoader.masterDataPlayerPrefKey + assetBundle.Key;
			PlayerPrefs.DeleteKey(key);
		}
	}

	public static string url = "http://bundle-download.example/";

	public IEnumerator StartLoad() 
	{
		if (Singleton<ResourceManager>.instance.b_UsingLocalDownload)
		{
			yield return DownloadFromLocal();
		} else
		{
			yield return DownloadFromServer();
		}

		// Both download paths set readyForRead only when every file has been handled; a failure
		// status is left in place for the caller to read.
		if (loadingStatus != LoadingStatus.readyForRead)
		{
			yield break;
		}
		loadingStatus = LoadingStatus.done;
	}

	#region downloadFromLocal
	public IEnumerator DownloadFromLocal()
	{
		loadingStatus =  LoadingStatus.startDownloadFileList;

		yield return DownloadFileListFromLocal();

		if (loadingStatus == LoadingStatus.failDownloadFileList || loadingStatus == LoadingStatus.timeOut)
		{
			yield break;
		}
		int LoadCount = 0;
		int MaxDownCount = serverFileList.files.Length;


		GameObject titleObj = GameObject.Find("TitleManager");
		PopupTitle title = titleObj != null ? titleObj.GetComponent<PopupTitle>() : null;
		if(title != null)
		{
			title.SetLoadProgress(LoadCount, MaxDownCount);
		}
		foreach (ServerFileList.ServerFile fileInfo in serverFileList.files)
		{
			string filePath = Application.persistentDataPath + "/" + fileInfo.basename;
			string streamingPath = Application.streamingAssetsPath + "/" + fileInfo.basename;
			
			if (Application.platform != RuntimePlatform.Android)
			{ 
				streamingPath = "file://" + streamingPath;
			}
			
			loadingStatus = LoadingStatus.startDownloadFile;
			// The callback treats isSuccess 0 as success, 1 as a timeout and any other positive
			// value as a download failure.
			yield return Coroutines.TinyWWW.getBytes(streamingPath, timeout, (isSuccess, bytes) =>
			{
				if (isSuccess >= 1)
				{
					loadingStatus = LoadingStatus.failDownloadFile;
					if(isSuccess == 1)
					{
						loadingStatus = LoadingStatus.timeOut;
					}
					return;
				}

				try
				{
					// Refuses to write anywhere outside persistentDataPath, for example for a
					// basename that contains ../.
					if(!IsInsideDataPath(filePath))
					{
						loadingStatus = LoadingStatus.failWriteFile;
						return;
					}
					if(File.Exists(filePath))
					{
						File.Delete(filePath);
					}
					File.WriteAllBytes(filePath, bytes);
					loadingStatus = LoadingStatus.completeDownload;
				}
				catch
				{
					loadingStatus = LoadingStatus.failWriteFile;
				}
			});
			// Only a timeout or a download failure ends the loop here; a failWriteFile status does
			// not.
			if(loadingStatus == LoadingStatus.timeOut)
				yield break;
			if (loadingStatus == LoadingStatus.failDownloadFile)
			{
				yield break;
			}
			LoadCount++;

			if(title != null)
			{
				title.SetLoadProgress(LoadCount, MaxDownCount);
			}

		}

		loadingStatus = LoadingStatus.readyForRead;
	}
	#endregion

	public bool isHighQAsset(string filename)
	{
		return filename.EndsWith(".hab");
	}

	public bool isLowQAsset(string filename)
	{
		return filename.EndsWith(".ab") && !isHighQAsset(filename) && !isCommonAsset(filename);
	}

	public bool isCommonAsset(string filename)
	{
		return filename.EndsWith(".cab");
	}

	/// <summary>
	/// Asset files are names ending in .ab, .cab or .hab; they take their save path and key from
	/// origin rather than from basename.
	/// </summary>
	public bool isAssetFile(string filename)
	{
		return isLowQAsset(filename) || isCommonAsset(filename) || isHighQAsset(filename);
	}

	#region downloadFromServer
	public IEnumerator DownloadFromServer()
	{
		loadingStatus = LoadingStatus.startDownloadFileList;

		yield return DownloadFileListFromServer();

		if (loadingStatus != LoadingStatus.completeDownloadFileList)
		{
			yield break;
		}
		m_DownloadTime = 0.0f;
		m_IsOpenDownCheck = false;
		int DownCount = 0;
		int MaxDownCount = serverFileList.files.Length;

		GameObject titleObj = GameObject.Find("TitleManager");
		PopupTitle title = titleObj != null ? titleObj.GetComponent<PopupTitle>() : null;

		if(title != null)
		{
			title.SetDownloadProgress(DownCount, MaxDownCount);
		}

		foreach (ServerFileList.ServerFile fileInfo in serverFileList.files)
		{
			// Skipped files still count toward progress. Example: with 10 files and 3 skipped, the
			// bar still ends at 10/10.
			if(BTBuildHelper.b_UsingLocalAsset && isAssetFile(fileInfo.basename))
			{
				DownCount++;
				continue;
			}

			// Only the quality tier that matches b_HighFlag is fetched: .hab when the flag is set,
			// .ab when it is not.
			if(isHighQAsset(fileInfo.basename) && !BTBuildHelper.b_HighFlag)
			{
				DownCount++;
				continue;
			}

			if(isLowQAsset(fileInfo.basename) && BTBuildHelper.b_HighFlag)
			{
				DownCount++;
				continue;
			}

			string localGitSha = null;

			if (isAssetFile(fileInfo.basename))
			{
				// The default First marks a file with no stored hash, which forces a download.
				localGitSha = PlayerPrefs.GetString(masterDataPlayerPrefKey + fileInfo.origin.Remove(0,14), "First");

			}
			else
				localGitSha = PlayerPrefs.GetString(masterDataPlayerPrefKey + fileInfo.basename, "First");
			
			bool needToDownload = false;
			if (localGitSha == "First")
			{
				needToDownload = true;
			}
			
			// Any change to the hash since the last successful write also forces a fresh download.
			if (fileInfo.gitsha != localGitSha)
			{
				needToDownload = true;
			}
			
			if (needToDownload)
			{
				// Passing true lets DownLoadFileFromServer keep the check-time flag, but only when
				// b_HighFlag is set.
				yield return DownLoadFileFromServer(fileInfo.origin,fileInfo.filePath, fileInfo.basename, fileInfo.gitsha, fileInfo.size, true);
			}
			else
			{
				string savePath = null;
				if (isAssetFile(fileInfo.basename))
				{
					savePath = Application.persistentDataPath + "/" + fileInfo.origin.Remove(0,14);
				}
				else
					savePath = Application.persistentDataPath + "/" + fileInfo.basename;
				
				// Reached when the hash is unchanged but the file is missing from disk; it is
				// fetched again without the check-time flag.
				if (!File.Exists(savePath))				//지울 필요가 없는 파일이나 원래 로컬에 없었다면
				{
					yield return DownLoadFileFromServer(fileInfo.origin,fileInfo.filePath, fileInfo.basename, fileInfo.gitsha, fileInfo.size, false);
				}
				else
				{
					loadingStatus = LoadingStatus.noNeedDownload; // 지울 필요가 없는 파일이 로컬에 존재함.
				}
			}

			// Any status other than a completed or an unneeded download ends the pass and is left
			// for StartLoad to see; a timeout exits the same way.
			if (loadingStatus == LoadingStatus.timeOut)
				yield break;
			
			if (loadingStatus != LoadingStatus.completeDownload && loadingStatus != LoadingStatus.noNeedDownload)
			{
				yield break;
			}

			DownCount++;
			if(title != null)
			{
				title.SetDownloadProgress(DownCount, MaxDownCount);
			}
		}

		loadingStatus = LoadingStatus.readyForRead;

		Singleton<PopupManager>.instance.Close<PopupQualityselect>(0.0f, null, false);
	}

	IEnumerator DownLoadFileFromServer(string svFileOrigin, string svFilePath, string svFileName, string svFileHash, int svFileSize, bool IsCheckTime = false)
	{
		loadingStatus = LoadingStatus.startDownloadFile;

		// The download URL is dataLoaderUrl followed by the listed filePath.
		string fileUrl = BTBuildHelper.dataLoaderUrl + svFilePath;
		if(IsCheckTime)
		{
			// The check-time flag stays set only on high-quality builds.
			IsCheckTime = BTBuildHelper.b_HighFlag;
		}
		
		yield return Coroutines.TinyWWW.getBytes(fileUrl, timeout, IsCheckTime, (isSuccess, bytes) =>
		{
			if (isSuccess >= 1)
			{
				loadingStatus = LoadingStatus.failDownloadFile;
				if(isSuccess == 1)
				{
					loadingStatus = LoadingStatus.timeOut;
				}
			}
			else if (CompleteDownload(bytes, svFileName, svFileHash, svFileSize))
			{
				// Reached only when the bytes hash to the listed gitsha; on a mismatch the status
				// becomes uncompletedDownload and nothing is written.
				try
				{
					string savePath;
					string prefsKey;
					if(isAssetFile(svFileName))
					{
						savePath = Application.persistentDataPath + "/" + svFileOrigin.Remove(0,14);
						prefsKey = DataLoader.masterDataPlayerPrefKey + svFileOrigin.Remove(0,14);
					}
					else
					{
						savePath = Application.persistentDataPath + "/" + svFileName;
						prefsKey = DataLoader.masterDataPlayerPrefKey + svFileName;
					}

					if(!IsInsideDataPath(savePath))
					{
						Logger.LogError("invalid file path in file list. FileName : " + svFileName);
						loadingStatus = LoadingStatus.failWriteFile;
						return;
					}

					// The directory is everything before the last '/', so nested origin paths get
					// their folders created. Example: a save path ending in a/b.ab creates the
					// folder a.
					int pathIndex = savePath.LastIndexOf("/");
					string dirPath = savePath.Substring(0, pathIndex);

					if(!Directory.Exists(dirPath))						//해당 폴더가 없다면
						Directory.CreateDirectory(dirPath);				//폴더를 생성하자

					if (File.Exists(savePath))
					{
						File.Delete(savePath);
					}

					// Files ending in .db are encrypted with AES-256 under Const.pk before saving,
					// so the hash check above runs on the plain downloaded bytes.
					if(svFileName.EndsWith(".db"))
					{
						bytes = AES.AESEncrypt256(bytes, bytes.Length, Const.pk);
					}
					File.WriteAllBytes(savePath, bytes);
					// The hash is stored only after the write succeeds, so a failed write leaves
					// the previous key in place.
					PlayerPrefs.SetString(prefsKey, svFileHash);
					loadingStatus = LoadingStatus.completeDownload;
				}
				catch(Exception ex)
				{
					Logger.LogError("exception occur while downloading masterdb from server. FileName : " + svFileName);
					Logger.LogError(ex.Message);
					loadingStatus = LoadingStatus.failWriteFile;
				}
			}
			else
			{
				loadingStatus = LoadingStatus.uncompletedDownload;
			}
		});
		
	}

	private static bool IsInsideDataPath(string path)
	{
		// Both paths pass through GetFullPath, so .. segments are resolved before the prefix
		// check. The trailing separator stops a sibling folder whose name merely begins with the
		// base folder's name from passing.
		string basePath = Path.GetFullPath(Application.persistentDataPath);
		if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
		{
			basePath += Path.DirectorySeparatorChar;
		}
		string fullPath = Path.GetFullPath(path);
		return fullPath.StartsWith(basePath, StringComparison.Ordinal);
	}

	private bool CompleteDownload(byte[] _byte, string _svFileName, string _svFileHash, int _svFileSize)
	{
		byte[] fileHash;
		StringBuilder fileHashString = new StringBuilder();
		SHA1 sha1 = SHA1.Create();
		
		// Hashes the content as a git blob object: SHA-1 over the text blob <size>, one zero byte,
		// then the bytes. Example: a 3-byte file is hashed as the header blob 3, a 0 byte, then
		// its 3 bytes.
		string formatString = "blob "+_svFileSize; //start charactor
		Byte[] headerData;
		Byte[] nullData = new Byte[1];
		nullData[0] = 0;
		headerData = Encoding.UTF8.GetBytes(formatString);
		
		sha1.TransformBlock(headerData, 0, headerData.Length, null, 0);
		sha1.TransformBlock(nullData, 0, nullData.Length, null, 0);
		sha1.TransformFinalBlock(_byte, 0, _byte.Length);
		
		fileHash = sha1.Hash;
		
		for (int i = 0; i < fileHash.Length; i++)
		{
			// Each byte becomes two lower-case hex digits, giving the 40-character string compared
			// with gitsha; the comparison is case-sensitive.
			fileHashString.Append(fileHash[i].ToString("x2"));
		}
		
		if (_svFileHash == fileHashString.ToString())
		{
			return true;
		}
		return false;
	}
	#endregion

	#region readFileList
	IEnumerator DownloadFileListFromServer()
	{
		string infoFileUrl = String.Empty;

		// iOS devices and the macOS editor read the list under ios/; every other platform reads it
		// under aos/.
		if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor) {
			infoFileUrl = BTBuildHelper.dataLoaderUrl + "ios/" + infoFile;
		} else {
			infoFileUrl = BTBuildHelper.dataLoaderUrl + "aos/" + infoFile;
		}

		yield return Coroutines.TinyWWW.getText(infoFileUrl, timeout, (isSuccess, resultText) =>
		{
			// Any non-zero result counts as a failure here, and 1 is reported as a timeout.
			if (isSuccess != 0)
			{
				loadingStatus = LoadingStatus.failDownloadFileList;
				if(isSuccess == 1)
				{
					loadingStatus = LoadingStatus.timeOut;
				}
				return;
			}
			try
			{
				// A parse error is caught and reported as failDownloadFileList.
				serverFileList = JsonFx.Json.JsonReader.Deserialize<ServerFileList>(resultText);
				loadingStatus = LoadingStatus.completeDownloadFileList;
			}
			catch(Exception)
			{
				loadingStatus = LoadingStatus.failDownloadFileList;
			}
		});

		if (loadingStatus != LoadingStatus.completeDownloadFileList)
		{
			yield break;
		}

		DirectoryInfo di = new DirectoryInfo(Application.persistentDataPath);

		// Runs only after the list has been read, because DeleteNotExist compares files against
		// serverFileList.files.
		yield return DeleteNotExist(di);
	}

	IEnumerator DownloadFileListFromLocal()
	{
		string streamingPath = Application.streamingAssetsPath + "/" + "info.json";
		
		if (Application.platform != RuntimePlatform.Android)
		{ 
			streamingPath = "file://" + streamingPath;
		}

		yield return Coroutines.TinyWWW.getText(streamingPath, timeout, (isSuccess, resultText) =>
		{
			if (isSuccess >= 1)
			{
				loadingStatus = LoadingStatus.failDownloadFileList;
				if(isSuccess == 1)
				{
					loadingStatus = LoadingStatus.timeOut;
				}
				return;
			}
			serverFileList = JsonFx.Json.JsonReader.Deserialize<ServerFileList>(resultText);
		});

		// On success the status stays at startDownloadFileList, so only the two failure values are
		// tested.
		if (loadingStatus == LoadingStatus.failDownloadFileList || loadingStatus == LoadingStatus.timeOut)
		{
			yield break;
		}

		DirectoryInfo di = new DirectoryInfo(Application.persistentDataPath);

		yield return DeleteNotExist(di);


	}
	#endregion

	public IEnumerator DeleteNotExist(DirectoryInfo di)
	{
		// A file is kept only if its name equals some listed basename; matching uses the file name
		// alone, so a file with a listed name survives in any subfolder.
		FileInfo[] fia = di.GetFiles();
		for (int i = 0; i < fia.Length; i++)
		{
			FileInfo file = fia[i];
			bool found = false;
			for (int j = 0; j < serverFileList.files.Length; j++)
			{
				if (file.Name == serverFileList.files[j].basename)
				{
					found = true;
					break;
				}

			}

			// Yielding once per file and once per folder spreads the scan over several frames.
			yield return null;

			if (!found)
			{
				file.Delete();
			}
		}

		DirectoryInfo[] da = di.GetDirectories();
		for (int i = 0; i < da.Length; i++)
		{
			DirectoryInfo childDi = da[i];
			
			yield return null;

			// Recurses into each subfolder with the same list; folders themselves are never
			// removed.
			yield return DeleteNotExist(childDi);
		}
	}

}

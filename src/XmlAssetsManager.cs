/*
 * Loads a fixed set of AssetBundles (scene grid, scene config, dungeon data, data bytes, common
 * atlas, music, and separately a font bundle) and serves text, byte and audio assets from them by
 * name. LoadXmlAssetsData or LoadFontAssetsData builds each bundle's URL. LoadResConfigData then
 * starts one LoadWWW coroutine per URL, and a shared handler stores each finished bundle in its
 * static field by matching the file name in the URL. The static readers return content only after
 * that handler has filled their field; until then they log and return empty or null. Progress and
 * completion go to caller callbacks, and failed downloads are retried on the web player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using LoaderLib.Utils;

using Welrovo.Util;
using Welrovo.GameData;


/// <summary>
/// AssetBundle管理类（包括:SceneGrid.bundle,SceneConfig.bundle,DungeonData.bundle,DataBytes.bundle,MusicSet.bundle,msyhttfFont.ab）
/// </summary>
public class XmlAssetsManager
{

    private static AssetBundle mSceneGridAsset;					   //SceneGrid.bundle的AssetBundle
    private static AssetBundle mDungeonDataAsset;				   //DungeonData.bundle的AssetBundle
	private static AssetBundle mSceneConfigAsset;				   //SceneConfig.bundle的AssetBundle
    private static AssetBundle mDataBytesAsset;					   //DataBytes.bundle的AssetBundle
    private static AssetBundle mMusicSetAsset;					   //MusicSet.bundle的AssetBundle
    public static AssetBundle mMsyhFontAsset;			           //msyhttfFont.ab的AssetBundle

    /// <summary>
    /// Created when the type initializes. The Instance setter can replace it.
    /// </summary>
    private static XmlAssetsManager instance = new XmlAssetsManager();


    /// <summary>
    /// Kept on the instance so LoadXmlAssetsDataFunc can pass them on. A later LoadXmlAssetsData
    /// call overwrites them.
    /// </summary>
    System.Action<bool> finishCallBack = null;
    System.Action<int, int> progressCallBack = null;
    /// <summary>
    /// Counts finished rounds on the web player. LoadResConfigData gives up with false once it
    /// reaches 3.
    /// </summary>
    int mTagLoadConfigErrorTimes = 0;
    /// <summary>
    /// Paths that failed in the current round. The load handler fills it, and it is emptied before
    /// each new batch.
    /// </summary>
    List<string> mResErrorConfigsPathList = new List<string>();

    private XmlAssetsManager()
    {
    }
    
    /// <summary>
    /// Every bundle field starts null and stays null until LoadResConfigData's handler assigns it
    /// after a successful download.
    /// </summary>
    static XmlAssetsManager()
    {
        mSceneGridAsset				= null;
        mDungeonDataAsset			= null;
		mSceneConfigAsset			= null;
        mDataBytesAsset             = null;
        mMusicSetAsset              = null;
        mMsyhFontAsset              = null;
    }

    /// <summary>
    /// 加载SceneGrid.bundle的Xml文件
    /// </summary>
    public static string LoadSceneGridXml(string filename)
    {
        
        if (string.IsNullOrEmpty(filename)) LoggerHelper.Info("XmlAssetsManager:LoadSceneGridXml(), the filename is empty.");

        // Bundle assets are looked up by name without extension, so "town.xml" becomes "town".
        // Replace removes every ".xml" occurrence, not just a trailing one.
        if (filename.Contains(".xml"))
           filename = filename.Replace(".xml", "");

        string content = "";

        // A null bundle means loading has not finished or this bundle failed. The caller then gets
        // an empty string, not null.
        if (mSceneGridAsset != null)
        {
            // If no asset has that name, Load returns null and the cast keeps it null, so the miss
            // is logged and "" is returned.
            TextAsset text = (TextAsset)mSceneGridAsset.Load(filename, typeof(TextAsset));
            if (text != null)
            {
                content = text.text;
            }
            else
            {
                LoggerHelper.Info("XmlAssetsManager:LoadSceneGridXml(), don't find " + filename);
            }
        }
        else
        {
            LoggerHelper.Info("*** XmlAssetsManager.mSceneGridAsset ==null");
        }
        return content;
    }
	
	
	/// <summary>
	/// 加载DungeonData.bundle的Xml文件
	/// </summary>
	public static string LoadDungeoDataXml(string filename)
	{
		
		// Same flow as LoadSceneGridXml, against the dungeon bundle.
		if (string.IsNullOrEmpty(filename)) LoggerHelper.Info("XmlAssetsManager:LoadDungeoDataXml(), the filename is empty.");
		
		if (filename.Contains(".xml"))
			filename = filename.Replace(".xml", "");
		
		string content = "";
		
		if (mDungeonDataAsset != null)
		{
			TextAsset text = (TextAsset)mDungeonDataAsset.Load(filename, typeof(TextAsset));
			if (text != null)
			{
				content = text.text;
			}
			else
			{
				LoggerHelper.Info("XmlAssetsManager:LoadDungeoDataXml(), don't find " + filename);
			}
		}
		else
		{
			LoggerHelper.Info("*** XmlAssetsManager.mDungeonDataAsset ==null");
		}
		return content;
	}

	/// <summary>
    /// 加载SceneConfig.bundle里的Xml文件
	/// </summary>
	public static string LoadSceneConfigXml(string filename)
	{
        // Same flow again for the scene config bundle. Callers cannot tell a missing file from an
        // empty one, since both give "".
        if (string.IsNullOrEmpty(filename)) LoggerHelper.Info("XmlAssetsManager:LoadSceneConfigXml(), the filename is empty.");

        if (filename.Contains(".xml"))
			filename = filename.Replace(".xml", "");
		
		string content = "";
		
		if (mSceneConfigAsset != null)
		{
			TextAsset text = (TextAsset)mSceneConfigAsset.Load(filename, typeof(TextAsset));
			if (text != null)
			{
				content = text.text;
			}
			else
			{
				LoggerHelper.Info("XmlAssetsManager:LoadSceneConfigXml(), don't find " + filename);
			}
		}
		else
		{
			LoggerHelper.Info("*** XmlAssetsManager.mSceneConfigAsset ==null");
		}
		return content;
	}


    /// <summary>
    /// 加载DataBytes.bundle里的配置
    /// </summary>
    public static byte[] LoadDataBytesData(string filename)
    {
        // Unlike the XML readers, this returns null on any miss and the raw bytes of the TextAsset
        // otherwise.
        if (string.IsNullOrEmpty(filename)) LoggerHelper.Info("XmlAssetsManager:LoadDataBytesData(), the filename is empty.");

        if (filename.Contains(".bytes"))
            filename = filename.Replace(".bytes", "");

        if (mDataBytesAsset != null)
        {
            TextAsset text = (TextAsset)mDataBytesAsset.Load(filename, typeof(TextAsset));
            if (text != null)
            {
                return text.bytes;
            }
            else
            {
                LoggerHelper.Info("XmlAssetsManager:LoadDataBytesData(), don't find " + filename);
            }
        }
        else
        {
            LoggerHelper.Info("*** XmlAssetsManager.mDataBytesAsset ==null");
        }
        return null;
    }


    /// <summary>
    /// 加载mp3
    /// </summary>
    public static UnityEngine.Object LoadMusicAssetBundle(string filename)
    {
        // Returns the loaded object as a plain UnityEngine.Object for callers to cast. Null covers
        // both an unloaded bundle and an unknown name.
        if (string.IsNullOrEmpty(filename)) LoggerHelper.Info("XmlAssetsManager:LoadMusicAssetBundle(), the filename is empty.");

        if (filename.Contains(".mp3"))
            filename = filename.Replace(".mp3", "");

        if (mMusicSetAsset != null)
        {
            UnityEngine.Object obj = mMusicSetAsset.Load(filename, typeof(UnityEngine.Object));
            if (obj != null)
            {
                return obj;
            }
            else
            {
                LoggerHelper.Info("XmlAssetsManager:LoadMusicAssetBundle(), don't find " + filename);
            }
        }
        else
        {
            LoggerHelper.Info("*** XmlAssetsManager.mMusicSetAsset ==null");
        }
        return null;
    }
    /// <summary>
    /// Entry point for the main bundle batch. The progress callback receives (finished, total) and
    /// the finish callback receives true or false.
    /// </summary>
    public void LoadXmlAssetsData(System.Action<int, int> progress = null, System.Action<bool> callback = null)
    {
            // When resources are not loaded from bundles, this reports false at once and starts no
            // download. The progress callback is never called.
            if (!VersionManager.GlobleLoadResFromBundle)
            {
                if (callback != null) callback(false);
            }
            else {
                progressCallBack = progress;
                finishCallBack = callback;


                // Returns before any bundle arrives; results come later through the stored
                // callbacks.
                LoadXmlAssetsDataFunc();
            }
    }

    /// <summary>
    /// Builds six bundle URLs in a fixed pattern and hands them to LoadResConfigData as one batch.
    /// </summary>
    private void LoadXmlAssetsDataFunc()
    {

        // persistentPath is tried first, and streamingPath is the fallback when that file is
        // absent on disk.
        string persistentPath = SystemConfig.GetSyncResRlativePath(true);
        string streamingPath = SystemConfig.GetSyncResRlativePath(false);
		List<string> pathList = new List<string>();
        
        
        //打开进度条
        if (progressCallBack != null) progressCallBack(0, 4);	
		


        string pathSceneGrid = persistentPath + "res/Scene/grid/SceneGrid.bundle";
        if (Application.platform != RuntimePlatform.WindowsWebPlayer)
        {
            string filePath = pathSceneGrid.Replace("file:///", "");
            if (!Utils.FileExists(filePath))
            {
                pathSceneGrid = streamingPath + "res/Scene/grid/SceneGrid.bundle";
            }
        }
        else {

            // On the web player, append "?" plus the bundle's version from BundleInfoDic, or the
            // game version when the bundle is not listed, e.g. "...SceneGrid.bundle?12".
            if (VersionManager.Instance.BundleInfoDic.ContainsKey("SceneGrid.bundle"))
            {
                BundleInfoData info = VersionManager.Instance.BundleInfoDic["SceneGrid.bundle"];
                pathSceneGrid = persistentPath + "res/Scene/grid/SceneGrid.bundle?" + info.GetVersion();
            }
            else {
                pathSceneGrid = persistentPath + "res/Scene/grid/SceneGrid.bundle?" + SystemConfig.gameConfig.gameVersion;
            }
        }
        pathList.Add(pathSceneGrid);



        // Each following block repeats the SceneGrid pattern for another bundle.
        string pathSceneConfig = persistentPath + "res/sceneConfig/SceneConfig.bundle";//(可动态更新)
        if (Application.platform != RuntimePlatform.WindowsWebPlayer)
        {
            string filePath = pathSceneConfig.Replace("file:///", "");
            if (!Utils.FileExists(filePath))
            {
                pathSceneConfig = streamingPath + "res/sceneConfig/SceneConfig.bundle";
            }
        }
        else
        {
            if (VersionManager.Instance.BundleInfoDic.ContainsKey("SceneConfig.bundle"))
            {
                BundleInfoData info = VersionManager.Instance.BundleInfoDic["SceneConfig.bundle"];
                pathSceneConfig = persistentPath + "res/sceneConfig/SceneConfig.bundle?" + info.GetVersion();
            }
            else {
                pathSceneConfig = persistentPath + "res/sceneConfig/SceneConfig.bundle?" + SystemConfig.gameConfig.gameVersion;
            }
        }
        pathList.Add(pathSceneConfig);
        

        string pathDungeonData = persistentPath + "res/dungeonData/DungeonData.bundle";//(可动态更新)
        if (Application.platform != RuntimePlatform.WindowsWebPlayer)
        {
            string filePath = pathDungeonData.Replace("file:///", "");
            if (!Utils.FileExists(filePath))
            {
                pathDungeonData = streamingPath + "res/dungeonData/DungeonData.bundle";
            }
        }
        else
        {
            if (VersionManager.Instance.BundleInfoDic.ContainsKey("DungeonData.bundle"))
            {
                BundleInfoData info = VersionManager.Instance.BundleInfoDic["DungeonData.bundle"];
                pathDungeonData = persistentPath + "res/dungeonData/DungeonData.bundle?" + info.GetVersion();
            }
            else
            {
                pathDungeonData = persistentPath + "res/dungeonData/DungeonData.bundle?" + SystemConfig.gameConfig.gameVersion;
            }
        }
        pathList.Add(pathDungeonData);



        string pathDataBytes = persistentPath + "res/data/DataBytes.bundle"; //（可动态更新）
        if (Application.platform != RuntimePlatform.WindowsWebPlayer)
        {
            string filePath = pathDataBytes.Replace("file:///", "");
            if (!Utils.FileExists(filePath))
            {
                pathDataBytes = streamingPath + "res/data/DataBytes.bundle";
            }
        }
        else
        {
            if (VersionManager.Instance.BundleInfoDic.ContainsKey("DataBytes.bundle"))
            {
                BundleInfoData info = VersionManager.Instance.BundleInfoDic["DataBytes.bundle"];
                pathDataBytes = persistentPath + "res/data/DataBytes.bundle?" + info.GetVersion();
            }
            else {
                pathDataBytes = persistentPath + "res/data/DataBytes.bundle?" + SystemConfig.gameConfig.gameVersion;
            }
        }
        pathList.Add(pathDataBytes);


        // The common atlas loads in the same batch, but the handler only calls LoadAll on it and
        // keeps no field for it.
        string pathIcon = persistentPath + "res/UIPrefabs/UIRes/Common_AtlasprefabAtlas.ab";
        if (Application.platform != RuntimePlatform.WindowsWebPlayer)
        {
            string filePath = pathIcon.Replace("file:///", "");
            if (!Utils.FileExists(filePath))
            {
                pathIcon = streamingPath + "res/UIPrefabs/UIRes/Common_AtlasprefabAtlas.ab";
            }
        }
        else
        {
            if (VersionManager.Instance.BundleInfoDic.ContainsKey("Common_AtlasprefabAtlas.ab"))
            {
                BundleInfoData info = VersionManager.Instance.BundleInfoDic["Common_AtlasprefabAtlas.ab"];
                pathIcon = persistentPath + "res/UIPrefabs/UIRes/Common_AtlasprefabAtlas.ab?" + info.GetVersion();
            }
            else {
                pathIcon = persistentPath + "res/UIPrefabs/UIRes/Common_AtlasprefabAtlas.ab?" + SystemConfig.gameConfig.gameVersion;
            }
        }
        pathList.Add(pathIcon);


        string pathMusicBundle = persistentPath + "res/Sounds/Music/MusicSet.bundle";
        if (Application.platform != RuntimePlatform.WindowsWebPlayer)
        {
            string filePath = pathMusicBundle.Replace("file:///", "");
            if (!Utils.FileExists(filePath))
            {
                pathMusicBundle = streamingPath + "res/Sounds/Music/MusicSet.bundle";
            }
        }
        else
        {
            if (VersionManager.Instance.BundleInfoDic.ContainsKey("MusicSet.bundle"))
            {
                BundleInfoData info = VersionManager.Instance.BundleInfoDic["MusicSet.bundle"];
                pathMusicBundle = persistentPath + "res/Sounds/Music/MusicSet.bundle?" + info.GetVersion();
            }
            else
            {
                pathMusicBundle = persistentPath + "res/Sounds/Music/MusicSet.bundle?" + SystemConfig.gameConfig.gameVersion;
            }
        }
        pathList.Add(pathMusicBundle);

        // Clears the retry state before the new batch so earlier failures do not count against it.
        mTagLoadConfigErrorTimes = 0;
        mResErrorConfigsPathList.Clear();
        LoadResConfigData(pathList, progressCallBack, finishCallBack);
    }
    /// <summary>
    /// Starts all downloads at once and counts completions in a closure. Progress reports (done,
    /// total) for each finished bundle.
    /// </summary>
    public void LoadResConfigData(List<string> pathList, System.Action<int, int> progress, System.Action<bool> callback)
    {
        if (pathList.Count > 0)
        {
            int currCount = 0;
            // allCount is fixed at the batch size, including empty entries, which the loop below
            // counts as already done.
            int allCount = pathList.Count;
            // Called once per download from a coroutine on the main thread, so currCount needs no
            // locking. Bundles finish in no set order relative to pathList.
            System.Action<AssetBundle, string> handle = (assetbundle, path) =>
            {
                if (assetbundle != null && !string.IsNullOrEmpty(path))
                {
                    // On success the URL may carry a "?version" suffix, so bundles are recognised
                    // by Contains on their file name rather than by equality.
                    if (path.Contains("SceneGrid.bundle"))
                    {
                        mSceneGridAsset = assetbundle;
                    }
                    else if (path.Contains("SceneConfig.bundle"))
                    {
                        mSceneConfigAsset = assetbundle;
                    }
                    else if (path.Contains("DungeonData.bundle"))
                    {
                        mDungeonDataAsset = assetbundle;
                    }
                    else if (path.Contains("DataBytes.bundle"))
                    {
                        mDataBytesAsset = assetbundle;
                    }
                    else if (path.Contains("msyhttfFont.ab"))
                    {
                        mMsyhFontAsset = assetbundle;
                        // All of the font bundle's assets are loaded right away rather than on
                        // first use.
                        mMsyhFontAsset.LoadAll();
                    }
                    else if (path.Contains("Common_AtlasprefabAtlas.ab"))
                    {
                        if (assetbundle != null) assetbundle.LoadAll();
                    }
                    else if (path.Contains("MusicSet.bundle"))
                    {
                        mMusicSetAsset = assetbundle;
                    }
                    LoggerHelper.Info("XmlAssetsManager:LoadResConfigData(resPath 加载成功 =" + path + ")");
                }
                else {
                    
                        // The failure path is the requested URL itself, so a retry asks for
                        // exactly the same address.
                        mResErrorConfigsPathList.Add(path);
                }
                currCount++;

                // Off the web player there is no retry. Failures stay in mResErrorConfigsPathList,
                // and the callback still gets true after the last completion.
                if(Application.platform != RuntimePlatform.WindowsWebPlayer)
                {
                    if (progress != null) progress(currCount, allCount);
                    
                    if (currCount >= allCount)
                    {
                        if (callback != null) callback(true);
                        return;
                    }
                    return;
                }
                // On the web player, each round is checked once every bundle in it has finished.
                if (progress != null) progress(currCount, allCount);
                if (currCount >= allCount)
                {
                    // Up to three rounds run: failures left after rounds 1 and 2 are retried, and
                    // after a third failing round the callback gets false.
                    mTagLoadConfigErrorTimes++;
                    if(mResErrorConfigsPathList.Count<=0)
                    {
                        mResErrorConfigsPathList.Clear();
                        if (callback != null) callback(true);
                        return;
                    }

                    if(mTagLoadConfigErrorTimes>=3)
                    {
                        if (callback != null) callback(false);
                        return;
                    }

                    // The list is copied before clearing because the retry's handler adds new
                    // failures to the same list while the copy drives the batch.
                    List<string> list = new List<string>();
                    foreach(string str in mResErrorConfigsPathList)
                    {
                        list.Add(str);
                    }
                    mResErrorConfigsPathList.Clear();
                    // The retry is a fresh call with its own counters, so progress restarts; e.g.
                    // two failed paths report (1,2) then (2,2).
                    LoadResConfigData(list, progress, callback);
                }
            };

            // Each non-empty path runs as its own coroutine on GameCoroutiner, so downloads
            // overlap.
            foreach (string resPath in pathList)
            {
                // An empty path is counted as done with no download, so only the remaining paths
                // call the handler.
                if (string.IsNullOrEmpty(resPath))
                {
                    currCount++;
                    continue;
                }

                LoggerHelper.Info("XmlAssetsManager:LoadResConfigData(resPath =" + resPath + ")");
                GameCoroutiner.Instance.StartCoroutine(LoadWWW(resPath, handle));
            }
        }
        else {

            callback(false);
        }

        
    }

    /// <summary>
    /// On error, passes null with the original path; on success, passes the bundle with w.url. The
    /// handler uses this to tell failure from success and to pick the field.
    /// </summary>
    public IEnumerator LoadWWW(string path, Action<AssetBundle, string> loaded)
    {
        WWW w = new WWW(path);
        yield return w;
        if (!string.IsNullOrEmpty(w.error))
        {
            if(loaded != null) loaded(null, path);
            w.Dispose();
            yield break;
        }
        if(loaded != null)
        loaded(w.assetBundle, w.url);
        w.Dispose();
    }

    /// <summary>
    /// The setter lets other code swap the shared instance. The static bundle fields are
    /// unaffected.
    /// </summary>
    public static XmlAssetsManager Instance
    {
        get
        {
            return XmlAssetsManager.instance;
        }
        set
        {
            XmlAssetsManager.instance = value;
        }
    }
    /// <summary>
    /// Same gate as LoadXmlAssetsData, but the callbacks are passed as arguments instead of being
    /// stored in fields.
    /// </summary>
    public void LoadFontAssetsData(System.Action<int, int> progress = null, System.Action<bool> callback = null)
    {
        if (!VersionManager.GlobleLoadResFromBundle)
        {
            if (callback != null) callback(false);
        }
        else
        {
            LoadFontAssetsDataFunc(progress, callback);
        }
    }
    /// <summary>
    /// Builds a one-path batch for the font bundle, using the same persistent/streaming fallback
    /// and web versioning as the main batch.
    /// </summary>
    private void LoadFontAssetsDataFunc(System.Action<int, int> progress = null, System.Action<bool> callback = null)
    {
        string persistentPath = SystemConfig.GetSyncResRlativePath(true);
        string streamingPath = SystemConfig.GetSyncResRlativePath(false);
        List<string> pathList = new List<string>();


        //打开进度条
        if (progress != null) progress(0, 4);
        if (Application.platform == RuntimePlatform.WindowsWebPlayer)
        {
		    //字体库
		    string pathFont = string.Empty;
		    if (VersionManager.Instance.BundleInfoDic.ContainsKey("msyhttfFont.ab"))
		    {
			    BundleInfoData info = VersionManager.Instance.BundleInfoDic["msyhttfFont.ab"];
			    pathFont = persistentPath + "res/UIPrefabs/UIRes/msyhttfFont.ab?" + info.GetVersion();
		    }
		    else
		    {
			    pathFont = persistentPath + "res/UIPrefabs/UIRes/msyhttfFont.ab?" + SystemConfig.gameConfig.gameVersion;
		    }
		    pathList.Add(pathFont);
        }else{
		    string pathFont = persistentPath + "res/UIPrefabs/UIRes/msyhttfFont.ab";
		    string filePath = pathFont.Replace("file:///", "");
		    if (!Utils.FileExists(filePath))
		    {
			    pathFont = streamingPath + "res/UIPrefabs/UIRes/msyhttfFont.ab";
		    }
		    pathList.Add(pathFont);
        }	
        // Shares the retry counter and failed-path list with the main batch. The handler stores
        // this bundle in mMsyhFontAsset.
        mTagLoadConfigErrorTimes = 0;
        mResErrorConfigsPathList.Clear();
        LoadResConfigData(pathList, progress, callback);
    }
}

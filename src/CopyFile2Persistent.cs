/*
 * Copies resource bundles from the installed package directory into the writable update directory,
 * guided by two VerFile.bytes manifests. The copy builds a list of missing or stale bundles and
 * copies them one per frame through chained coroutines. Each success is recorded in the update
 * manifest and progress is reported as it goes. At the end the manifest is saved, Config.bytes is
 * copied when needed and the finish callback runs.
 */
using Welrovo.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CopyFile2Persistent : MonoBehaviour 
{
    /// <summary>
    /// NORMAL is the default value of copyState, so a new component accepts copy callbacks; this
    /// class only ever moves it to PAUSE or FINISH.
    /// </summary>
    public enum COPY_STATE
    {
        NORMAL = 0,
        PAUSE = 1,
        FINISH = 2
    }

    /// <summary>
    /// Set once by createInstance; the instance property returns null until then.
    /// </summary>
    private static CopyFile2Persistent _instance;

    private Action<bool> _finishCallback;
    private Action<int, int> _progressCallback;

    public COPY_STATE copyState;

    /// <summary>
    /// Checked after each file copy; when true the chain stops with copyState PAUSE, and that file
    /// is neither counted nor recorded.
    /// </summary>
    public bool isNeedPause;

    private Dictionary<string, ResSyncItem>
        _localResSyncDict = new Dictionary<string, ResSyncItem>();


    /// <summary>
    /// Entries from the update directory's manifest; successful copies overwrite their entry, and
    /// this dictionary is what gets saved.
    /// </summary>
    private Dictionary<string, ResSyncItem>
        _updateResSyncDict = new Dictionary<string, ResSyncItem>();

    private List<ResSyncItem> _ResSyncList = new List<ResSyncItem>();

    /// <summary>
    /// _copyTotalCount stays fixed for a run while _copyCount counts down to zero; pending items
    /// are taken from the end of _ResSyncList.
    /// </summary>
    private int _copyTotalCount;
    private int _copyCount;

    /// <summary>
    /// Real time of the last manifest save during copying.
    /// </summary>
    private float _saveTime;

    public static CopyFile2Persistent instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Adds the component only on the first call; later calls, even with another GameObject, keep
    /// the existing instance.
    /// </summary>
    public static void createInstance(GameObject go)
    {
        if (_instance == null)
        {
            _instance = go.AddComponent<CopyFile2Persistent>();
        }

    }

    /// <summary>
    /// 启动复制以前会检查Config.bytes是否需要检查
    /// </summary>
    /// <param name="finishCallback"></param>
    public void startCopyBeforeUpdate(Action finishCallback, Action<int, int> progressCallback)
    {
        // With no finish callback nothing is loaded or copied.
        if (finishCallback == null)
        {
            return;
        }
        // The result of loadConfig is ignored; the server check runs whether or not the local
        // config loaded.
        StartCoroutine(VersionManager.Instance.loadConfig(delegate(bool state)
        {
            //加载Config
            string timeStamp = Convert.ToInt64((DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
            //加载线上版本配置
            string url = ResSyncManager.ServerConfigUrl + "Config.bytes" + "?" + timeStamp; //获取资源服务器上的Config配置文件路径
            // Every outcome of this load, whether success, error or the third callback, ends in
            // one call to finishCallback, either directly or after startCopy finishes.
            WWWManager.Instance.load(url,
            delegate(WWW www)
            {
                //加载版本配置
                VersionManager.Instance.setConfigEx(www.text, 2);

                //对比版本
                string[] localVersionMsgList = SystemConfig.gameConfig.gameVersionMsg.Split('.');//本地主版本
                string[] serverVersionMsgList = SystemConfig.serverConfig.gameVersionMsg.Split('.');//服务端版本

                // ver 1.3.3.xxxx
                // ver2 1.3.1.xxxx
                if (localVersionMsgList.Length != 4 || serverVersionMsgList.Length != 4)
                {
                    LoggerHelper.Info("gameVersion:" + SystemConfig.gameConfig.gameVersionMsg + " serverVersion:" + SystemConfig.serverConfig.gameVersionMsg);
                    finishCallback();
                    return;
                }

                // Only the first three parts are compared, major first. Local 1.3.1.x against
                // server 1.3.3.x matches on the first two parts and 1 < 3, so copying runs; local
                // 1.4.0.x against server 1.3.9.x does not.
                bool isNeedCopy = false;
                if (int.Parse(localVersionMsgList[0]) < int.Parse(serverVersionMsgList[0]))
                {
                    isNeedCopy = true;
                }
                else if (int.Parse(localVersionMsgList[0]) == int.Parse(serverVersionMsgList[0]))
                {
                    if (int.Parse(localVersionMsgList[1]) < int.Parse(serverVersionMsgList[1]))
                    {
                        isNeedCopy = true;
                    }
                    else if (int.Parse(localVersionMsgList[1]) == int.Parse(serverVersionMsgList[1]))
                    {
                        if (int.Parse(localVersionMsgList[2]) < int.Parse(serverVersionMsgList[2]))
                        {
                            isNeedCopy = true;
                        }
                    }
                }
                //判断主版本是否一致
                if (isNeedCopy)
                {
                    //复制文件
                    this.startCopy(delegate(bool state1)
                    {
                        finishCallback();
                    }, progressCallback);
                }
                else
                {
                    finishCallback();
                }

            },
            (error) =>
            {
                finishCallback();
            },
            () =>
            {
                finishCallback();
            });
        }));
    }

    /// <summary>
    /// The callbacks are kept in fields because the coroutine chain reports through them later.
    /// </summary>
    public void startCopy(Action<bool> finishCallback, Action<int, int> progressCallback = null)
    {
        LoggerHelper.Info("CopyFile2Persistent.startCopy");
        if (finishCallback == null)
        {
            return;
        }
        this._finishCallback = finishCallback;
        this._progressCallback = progressCallback;
        StartCoroutine(loadVerFile());
    }
    /// <summary>
    /// Empty text returns before Clear, so the dictionary keeps its old entries. Each row's columns
    /// are read in a fixed order: id, name, quoted asset-id list, relative path, bundle version,
    /// size, a 0/1 cache flag, update flag, timestamp and sync mode.
    /// </summary>
    private void LocalResSynsConfigEx(string text, Dictionary<string, ResSyncItem> resSyncDict)
    {
        string strTmp = text;

        if (string.IsNullOrEmpty(strTmp))
        {
            return;
        }
        if (SystemConfig.openDataEncrypt)
        {
            strTmp = DESCrypto.DecryptDES(strTmp, DESCrypto.keyss);
        }

        resSyncDict.Clear();
        TABFileLoad loader = new TABFileLoad("VerFile.bytes");
        loader.OpenFromText(strTmp);

        for (int i = 0; i < loader.RowsNum; i++)
        {
            List<FIELD> fields = loader.GetFieldsByIndex(i);
            try
            {
                int j = 0;
                ResSyncItem resSyncItem = new ResSyncItem();
                resSyncItem.mBundleId = Convert.ToInt32(fields[j++].FieldValueStr);
                resSyncItem.mBundleName = fields[j++].FieldValueStr;
                string assetIdString = fields[j++].FieldValueStr;
                assetIdString = assetIdString.Trim(new char[] { '"', '\\' });
                List<ulong> assetIdsDest = null;
                BundleID.ParserAssetIDList(assetIdString, ",", ref assetIdsDest);
                resSyncItem.mAssetIds = assetIdsDest;
                resSyncItem.mRelativePath = fields[j++].FieldValueStr;
                resSyncItem.mBundleVersion = fields[j++].FieldValueStr;
                resSyncItem.mBundleSize = Convert.ToInt32(fields[j++].FieldValueStr);
                resSyncItem.mUseCache = Convert.ToBoolean(Convert.ToInt32(fields[j++].FieldValueStr));
                resSyncItem.mUpdate = Convert.ToInt32(fields[j++].FieldValueStr);
                resSyncItem.mTimestamp = Convert.ToInt32(fields[j++].FieldValueStr);
                resSyncItem.mAsyncVersion = Convert.ToInt32(fields[j++].FieldValueStr); //是否同步到本地缓存目录下 （ 0不同步 1安装时打包同步 2启动时同步 3热补丁 ）
                // A row whose numbers fail to parse is logged and skipped; a duplicate bundle name
                // makes Add throw ArgumentException, which this handler does not catch.
                resSyncDict.Add(resSyncItem.mBundleName, resSyncItem);
            }
            catch (FormatException e)
            {
                LoggerHelper.Error(e);
            }

        }
    }

    /// <summary>
    /// 拷贝VerFile.bytes
    /// </summary>
    /// <returns></returns>
    IEnumerator loadVerFile()
    {
        // If the installed manifest can't be read, the run ends with copyState FINISH and
        // finishCallback(false), and nothing is copied.
        string localVerUrl = SystemConfig.GetSyncResRlativePath(false) + "VerFile.bytes";

        LoggerHelper.Info("加载安装包VerFile.bytes:" + localVerUrl);
        WWW www = new WWW(localVerUrl);

        yield return www;
        if (www == null || www.error != null || www.bytes == null)
        {
            LoggerHelper.Info("加载安装包VerFile.bytes失败");
            copyState = COPY_STATE.FINISH;
            this._finishCallback(false);
            yield break;
        }
        LocalResSynsConfigEx(www.text, _localResSyncDict);
        LoggerHelper.Info("加载安装包VerFile.bytes成功:" + _localResSyncDict.Count);

        string updateVerUrl = SystemConfig.GetSyncResRlativePath(true) + "VerFile.bytes";
        LoggerHelper.Info("加载更新目录VerFile.bytes:" + updateVerUrl);
        string tempPath = updateVerUrl.Replace("file:///", string.Empty);

        if (Utils.FileExists(tempPath))
        {
            LoggerHelper.Info("更新目录VerFile.bytes存在");
            //更新目录下的VerFile.bytes
            www = new WWW(updateVerUrl);
            yield return www;
            if (www == null || www.error != null || www.bytes == null)
            {
                LoggerHelper.Info("加载更新目录VerFile.bytes失败");
                copyState = COPY_STATE.FINISH;
                this._finishCallback(false);
                yield break;
            }
            LocalResSynsConfigEx(www.text, _updateResSyncDict);
            LoggerHelper.Info("加载更新目录VerFile.bytes成功:" + _updateResSyncDict.Count);
        }
        // With no update entries, both fields refer to the same dictionary object, so later writes
        // through _updateResSyncDict also change _localResSyncDict.
        if (_updateResSyncDict.Count == 0)
        {
            _updateResSyncDict = _localResSyncDict;
        }
        copyFiles();
    }

    /// <summary>
    /// 拷贝安装目录下的文件到更新目录
    /// </summary>
    private void copyFiles()
    {
        _saveTime = Time.realtimeSinceStartup;
        _ResSyncList.Clear();
        // When the package's gameVersion is newer, every bundle with a sync mode other than 0 is
        // queued unless the update entry has mUpdate 1, the same bundle version and an existing
        // file. Otherwise only bundles already in the update manifest are considered, and they are
        // skipped when they have mUpdate 1 and an existing file, whatever their version.
        if (SystemConfig.localConfig.gameVersion > SystemConfig.updateConfig.gameVersion)
        {
            //需要全部重新加载
            foreach (var item in _localResSyncDict)
            {
                //首包资源的过滤
                if (item.Value.mAsyncVersion == 0)
                {
                    continue;
                }

                if (_updateResSyncDict.ContainsKey(item.Key))
                {
                    //判断文件是否存在
                    if (_updateResSyncDict[item.Key].mUpdate == 1 && item.Value.mBundleVersion == _updateResSyncDict[item.Key].mBundleVersion && Utils.FileExists(_updateResSyncDict[item.Key].mBundleFilePath))
                    {
                        continue;
                    }
                }
                _ResSyncList.Add(item.Value);
            }
        }
        else
        {
            //如果已经存在，就不拷贝，没有拷贝
            foreach (var item in _localResSyncDict)
            {
                //首包资源不需要处理
                if (item.Value.mAsyncVersion == 0)
                {
                    continue;
                }

                if (!_updateResSyncDict.ContainsKey(item.Key))
                {
                    continue;
                }

                //判断文件是否存在
                if (_updateResSyncDict[item.Key].mUpdate == 1 && Utils.FileExists(_updateResSyncDict[item.Key].mBundleFilePath))
                {
                    continue;
                }
                _ResSyncList.Add(item.Value);
            }
        }

        _copyTotalCount = _ResSyncList.Count;
        _copyCount = _ResSyncList.Count;
        // With nothing queued, the run ends without saving the manifest.
        if (_copyCount == 0)
        {
            copyFilesEnd(false);
        }
        else
        {
            StartCoroutine(copyNextFile());
        }

    }

    /// <summary>
    /// Waits one frame, copies the bundle at index _copyCount - 1, and restarts itself from the
    /// copy callback until the count reaches zero, a pause occurs or copyState leaves NORMAL.
    /// </summary>
    private IEnumerator copyNextFile()
    {
        yield return 0;
        ResSyncItem localItem = _ResSyncList[_copyCount - 1];
        copyFile(localItem, delegate(bool isSuccess)
        {
            if (copyState != COPY_STATE.NORMAL)
            {
                return;
            }
            if (isNeedPause)
            {
                copyState = COPY_STATE.PAUSE;
                return;
            }
            //在回调里改动Dictionary有坑
            if (isSuccess)
            {
                // Only successful copies are recorded, with mUpdate set to 1, so a later run skips
                // them while their file exists.
                ResSyncItem resSyncItem = localItem.Clone();
                resSyncItem.mUpdate = 1;
                _updateResSyncDict[resSyncItem.mBundleName] = resSyncItem;

                float currentTime = Time.realtimeSinceStartup;
                // Saves at most once per 10 seconds of real time, so progress up to the last save
                // stays on disk.
                if (currentTime > _saveTime + 10f)
                {
                    ResSyncManager.saveVerFile(_updateResSyncDict);
                    _saveTime = currentTime;
                }
            }
            //设置进度
            _copyCount--;
            if (_copyCount < 0)
            {
                _copyCount = 0;
            }
            if (_progressCallback != null)
            {
                _progressCallback(_copyTotalCount - _copyCount, _copyTotalCount);
            }

            if (_copyCount == 0)
            {
                copyFilesEnd(true);
                return;
            }
            StartCoroutine(copyNextFile());

        });
    }


    /// <summary>
    /// Reads path + fileName from the package directory and writes it to the same relative path
    /// under the update directory. It reports true only when non-empty bytes were written.
    /// </summary>
    private void copyFile(string fileName, string path, Action<bool> callback)
    {
        string sourcePath = SystemConfig.GetSyncResRlativePath(false) + path;
        string targetPath = SystemConfig.GetSyncResRlativePath(true) + path;

        StartCoroutine(LoadWWW(sourcePath + fileName, (bytes) =>
        {
            if (bytes != null && bytes.Length > 0)
            {
                string tempPath = targetPath.Replace("file:///", string.Empty);
                Utils.CreateDirectory(tempPath);
                // OpenOrCreate does not truncate, so without the delete a shorter new file would
                // keep the old file's trailing bytes.
                Utils.DeleteFile(tempPath + fileName);
                try
                {
                    using (FileStream fs = new FileStream(tempPath + fileName, FileMode.OpenOrCreate))
                    {
                        fs.Write(bytes, 0, bytes.Length);
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelper.Info("复制文件失败：" + sourcePath + fileName);
                    LoggerHelper.Info(ex.Message);
                    if (callback != null)
                    {
                        callback(false);
                    }
                    return;
                }
                if (callback != null)
                {
                    callback(true);
                }
            }
            else
            {
                LoggerHelper.Info("复制文件失败：" + sourcePath + fileName);
                if (callback != null)
                {
                    callback(false);
                }
            }
        }));
    }

    /// <summary>
    /// Passes the bytes on success and null on any WWW error; with a null callback nothing is
    /// loaded.
    /// </summary>
    public IEnumerator LoadWWW(string path, Action<byte[]> callback)
    {
        if (callback == null)
        {
            yield break;
        }
        WWW www = new WWW(path);
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            callback(www.bytes);
        }
        else
        {
            callback(null);
        }
    }


    private void copyFile(ResSyncItem resSyncItem, Action<bool> callback)
    {
        copyFile(resSyncItem.mBundleName, resSyncItem.mRelativePath, callback);
    }

    /// <summary>
    /// 最后拷贝所有剩余的拷贝工作
    /// </summary>
    private void copyFilesEnd(bool isSave)
    {
        // isSave is false only when nothing was queued, and in that case the manifest is not
        // written.
        if (isSave)
        {
            ResSyncManager.saveVerFile(_updateResSyncDict);
        }
        // Config.bytes is copied when the package's gameVersion is newer or the update directory
        // has none. Its copy result is only logged, and finishCallback always receives true.
        if (SystemConfig.localConfig.gameVersion > SystemConfig.updateConfig.gameVersion
            ||
            !Utils.FileExists(SystemConfig.GetSyncResRlativePath(true).Replace("file:///",
                                                                               string.Empty) + "Config.bytes"))
        {

            //复制Config
            copyFile("Config.bytes", string.Empty, delegate(bool isSuccess)
            {
                LoggerHelper.Info("CopyFile2Persistent.endCopy " + isSuccess);
                copyState = COPY_STATE.FINISH;
                this._finishCallback(true);
            });

        }
        else
        {
            LoggerHelper.Info("CopyFile2Persistent.endCopy");
            copyState = COPY_STATE.FINISH;
            this._finishCallback(true);
        }

    }



}

/*
 * Loads the game's version data. loadConfig reads the packaged Config.bytes, then any updated
 * copy, and keeps the one with the higher gameVersion as SystemConfig.gameConfig. It then fills
 * BundleInfoDic from VerFile.bytes, preferring the update directory over the package. setConfigEx
 * turns Key/Value rows into a GameConfig by setting its public fields through reflection, and
 * stores the result in the SystemConfig slot chosen by type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Welrovo.Util;
using Welrovo.GameData;

/// <summary>
/// 版本管理：加载Config.bytes和VerFile.bytes
/// </summary>
public class VersionManager
{
    /// <summary>
    /// Created eagerly, so Instance is never null.
    /// </summary>
    private static VersionManager mInstance = new VersionManager();

    public static VersionManager Instance
    {
        get { return mInstance; }
    }

    /// <summary>
    /// 资源从AssetBundle加载（真机上为true）
    /// </summary>
    public static bool GlobleLoadResFromBundle = true;

    /// <summary>
    /// 有热更新资源丢失时为true
    /// </summary>
    public static bool SyncAssetSomeoneLost = false;

    /// <summary>
    /// 当前VerFile.bytes：bundle名 => 信息
    /// </summary>
    public Dictionary<string, BundleInfoData> BundleInfoDic = new Dictionary<string, BundleInfoData>();

    /// <summary>
    /// 加载安装包和更新目录的Config.bytes（较新的作为gameConfig），再从当前VerFile.bytes填充BundleInfoDic
    /// </summary>
    public IEnumerator loadConfig(Action<bool> callback)
    {
        WWW www = new WWW(SystemConfig.GetSyncResRlativePath(false) + "Config.bytes");
        yield return www;
        // If the packaged config fails to load, the callback gets false and BundleInfoDic is left
        // as it was.
        if (www.error != null)
        {
            LoggerHelper.Error("加载安装包Config.bytes失败:" + www.url + " " + www.error);
            if (callback != null) callback(false);
            yield break;
        }
        setConfigEx(www.text, 0);

        // updateConfig is reset first, so a missing update file means a default config rather than
        // one left over from an earlier call.
        SystemConfig.updateConfig = new GameConfig();
        string updateConfigUrl = SystemConfig.GetSyncResRlativePath(true) + "Config.bytes";
        if (Utils.FileExists(updateConfigUrl.Replace("file:///", string.Empty)))
        {
            www = new WWW(updateConfigUrl);
            yield return www;
            if (www.error == null) setConfigEx(www.text, 1);
        }
        // Only a strictly higher version wins; if both have version 5, the packaged config is
        // used.
        SystemConfig.gameConfig = SystemConfig.updateConfig.gameVersion > SystemConfig.localConfig.gameVersion ? SystemConfig.updateConfig : SystemConfig.localConfig;

        string verFileUrl = SystemConfig.GetSyncResRlativePath(true) + "VerFile.bytes";
        if (!Utils.FileExists(verFileUrl.Replace("file:///", string.Empty)))
        {
            verFileUrl = SystemConfig.GetSyncResRlativePath(false) + "VerFile.bytes";
        }
        www = new WWW(verFileUrl);
        yield return www;
        // A fresh dictionary is filled and swapped in at the end, so readers never see a
        // half-filled one; if reading or parsing fails, an empty dictionary replaces the old one.
        Dictionary<string, BundleInfoData> bundleInfoDic = new Dictionary<string, BundleInfoData>();
        if (www.error == null && !string.IsNullOrEmpty(www.text))
        {
            try
            {
                TABFileLoad loader = new TABFileLoad("VerFile.bytes");
                // The text is DES-decrypted only when openDataEncrypt is set.
                loader.OpenFromText(SystemConfig.openDataEncrypt ? DESCrypto.DecryptDES(www.text, DESCrypto.keyss) : www.text);
                for (int i = 0; i < loader.RowsNum; i++)
                {
                    BundleInfoData info = new BundleInfoData(loader.GetFieldsByIndex(i));
                    // When a bundle name appears more than once, the later row replaces the
                    // earlier one.
                    bundleInfoDic[info.GetBundleName()] = info;
                }
            }
            catch (Exception e)
            {
                LoggerHelper.Error(e);
            }
        }
        BundleInfoDic = bundleInfoDic;
        LoggerHelper.Info("VersionManager.loadConfig gameVersion:" + SystemConfig.gameConfig.gameVersion + " bundles:" + BundleInfoDic.Count);
        // The callback gets true even when VerFile.bytes was missing or could not be parsed.
        if (callback != null) callback(true);
    }

    /// <summary>
    /// 解析Config.bytes（Key、Value两列）：type 0安装包 1更新目录 2资源服务器
    /// </summary>
    public void setConfigEx(string text, int type)
    {
        GameConfig config = new GameConfig();
        TABFileLoad loader = new TABFileLoad("Config.bytes");
        loader.OpenFromText(text);
        for (int i = 0; i < loader.RowsNum; i++)
        {
            List<FIELD> row = loader.GetFieldsByIndex(i);
            // A row is skipped if it has fewer than two columns or if its first column does not
            // name a public GameConfig field.
            FieldInfo field = row.Count < 2 ? null : typeof(GameConfig).GetField(row[0].FieldValueStr);
            if (field == null)
            {
                continue;
            }
            try
            {
                // The value text is converted to the field's type; a FormatException is logged and
                // that field keeps its default value.
                field.SetValue(config, Convert.ChangeType(row[1].FieldValueStr, field.FieldType));
            }
            catch (FormatException e)
            {
                LoggerHelper.Error(e);
            }
        }
        // Any other type value parses the text but stores it nowhere.
        if (type == 0)
        {
            SystemConfig.localConfig = config;
        }
        else if (type == 1)
        {
            SystemConfig.updateConfig = config;
        }
        else if (type == 2)
        {
            SystemConfig.serverConfig = config;
        }
    }
}

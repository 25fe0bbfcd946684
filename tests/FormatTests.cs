/*
 * Checks the helpers the resource jobs rest on: tab-separated tables, asset ID lists, DES text
 * encryption, XML into SecurityElement trees, and the config and VerFile loading in
 * VersionManager. The later tests run the real config load against the package and persistent
 * folders that HostTest sets up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using UnityEngine;
using Welrovo.Util;
using Xunit;

/// <summary>The rules of the files and helpers that the resource jobs rest on.</summary>
public class FormatTests : HostTest
{
    [Fact]
    public void TabTextSkipsItsTwoHeaderLinesAndBlankLines()
    {
        TABFileLoad loader = new TABFileLoad("VerFile.bytes");
        // The first two lines are headers, and empty lines are dropped whether they end in CRLF or
        // LF, leaving two rows; a trailing empty field is kept as an empty string.
        loader.OpenFromText("NUM\tTEXT\r\nId\tName\r\n\r\n1\ta b\r\n\n2\t\r\n");
        Assert.Equal(2, loader.RowsNum);
        Assert.Equal(new[] { "1", "a b" }, loader.GetFieldsByIndex(0).ConvertAll(f => f.FieldValueStr));
        Assert.Equal(new[] { "2", "" }, loader.GetFieldsByIndex(1).ConvertAll(f => f.FieldValueStr));
    }

    [Fact]
    public void AssetIdListIsAlwaysAListAndEmptyForEmptyText()
    {
        List<ulong> ids = null;
        // A trailing separator adds no entry, and 1152921504606846976, beyond the int range,
        // parses into the ulong list.
        BundleID.ParserAssetIDList("12,1152921504606846976,", ",", ref ids);
        Assert.Equal(new ulong[] { 12, 1152921504606846976 }, ids);
        List<ulong> none = null;
        // Empty text still fills the ref list with an empty list instead of leaving it null.
        BundleID.ParserAssetIDList("", ",", ref none);
        Assert.Empty(none);
    }

    [Fact]
    public void DesDecryptsWhatItEncryptedAndThePackageVerFile()
    {
        string text = "BundleId\t名字\n1\tSceneConfig.bundle\n";
        string secret = DESCrypto.EncryptDES(text, DESCrypto.keyss);
        Assert.NotEqual(text, secret);
        Assert.Equal(text, DESCrypto.DecryptDES(secret, DESCrypto.keyss));
        // The package VerFile is stored encrypted with the same key and decrypts to tab-separated
        // rows.
        Assert.Contains("\tSceneConfig.bundle\t", ReadVerFile(Path.Combine(Package, "VerFile.bytes")));
    }

    [Fact]
    public void XmlBecomesASecurityElementTreeOrNull()
    {
        SecurityElement root = XMLParser.LoadXML("<ROOT><GROUND groundId=\"1\"><RESULTS><RESULT type=\"UI\" resName=\"Bag\"/></RESULTS></GROUND><NOTE>a&amp;b</NOTE></ROOT>");
        Assert.Equal("ROOT", root.Tag);
        SecurityElement ground = (SecurityElement)root.Children[0];
        Assert.Equal("1", ground.Attribute("groundId"));
        Assert.Equal("Bag", ground.SearchForChildByTag("RESULTS").SearchForChildByTag("RESULT").Attribute("resName"));
        Assert.Equal("a&b", root.SearchForChildByTag("NOTE").Text);
        // Malformed or empty text gives null instead of throwing.
        Assert.Null(XMLParser.LoadXML("not xml <"));
        Assert.Null(XMLParser.LoadXML(""));
    }

    [Fact]
    public void ConfigTextBecomesTheGameConfigItsTypeNames()
    {
        string text = "TEXT\tTEXT\nKey\tValue\ngameVersion\t7\ngameVersionMsg\t1.2.3.7\nassetType\tSMALL\nisDebug\ttrue\nunknown\tx\n";
        // The second argument picks the target: 0 fills localConfig, 1 updateConfig and 2
        // serverConfig; the unknown key is ignored and "true" becomes a bool.
        VersionManager.Instance.setConfigEx(text, 0);
        VersionManager.Instance.setConfigEx(text.Replace("\t7", "\t8"), 1);
        VersionManager.Instance.setConfigEx(text.Replace("\t7", "\t9"), 2);
        Assert.Equal(7, SystemConfig.localConfig.gameVersion);
        Assert.Equal("1.2.3.7", SystemConfig.localConfig.gameVersionMsg);
        Assert.Equal("SMALL", SystemConfig.localConfig.assetType);
        Assert.True(SystemConfig.localConfig.isDebug);
        Assert.Equal(8, SystemConfig.updateConfig.gameVersion);
        Assert.Equal(9, SystemConfig.serverConfig.gameVersion);
    }

    [Fact]
    public void LoadConfigTakesTheNewerConfigAndTheCurrentVerFile()
    {
        // From the package alone the game version is 100, and the bundle table holds the package
        // rows.
        LoadConfig();
        Assert.Equal(100, SystemConfig.gameConfig.gameVersion);
        Assert.Equal(0, VersionManager.Instance.BundleInfoDic["Loginprefab.bundle"].GetUpdate());
        Assert.Equal(0, VersionManager.Instance.BundleInfoDic["battlemp3.bundle"].GetAsycnVersion());
        Assert.Empty(VersionManager.Instance.BundleInfoDic["DataBytes.bundle"].GetAssetIDs());

        // A persistent Config at 101 wins over the package's 100 for gameConfig while localConfig
        // keeps 100, and the persistent VerFile replaces the bundle table entirely, leaving its
        // one row.
        WriteConfig(Path.Combine(Persistent, "Config.bytes"), 101, "1.0.0.101");
        File.WriteAllText(Path.Combine(Persistent, "VerFile.bytes"), DESCrypto.EncryptDES(
            "NUM\tTEXT\nBundleId\tBundleName\n5\tOnly.bundle\t1,2\tres/\tmd5\t10\t0\t1\t1700000000\t1\n", DESCrypto.keyss));
        LoadConfig();
        Assert.Equal(101, SystemConfig.gameConfig.gameVersion);
        Assert.Equal(100, SystemConfig.localConfig.gameVersion);
        Assert.Equal(new[] { "Only.bundle" }, VersionManager.Instance.BundleInfoDic.Keys);
    }

    [Fact]
    public void LoadConfigFailsWithoutThePackageConfig()
    {
        // Pointing streamingAssetsPath at a missing folder makes loadConfig report false.
        Application.streamingAssetsPath = "file://" + Persistent + "/none";
        bool? state = null;
        LoaderLib.Utils.GameCoroutiner.Instance.StartCoroutine(VersionManager.Instance.loadConfig(s => state = s));
        Assert.True(RunUntil(() => state != null));
        Assert.False(state);
    }
}

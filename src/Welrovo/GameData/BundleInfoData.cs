/*
 * Holds one row of VerFile.bytes, with typed values parsed from the row's ten columns. After
 * construction only the update flag can be changed.
 */
using System;
using System.Collections.Generic;
using Welrovo.Util;

namespace Welrovo.GameData
{
    /// <summary>
    /// VerFile.bytes的一行：与ResSyncItem相同的列和类型
    /// </summary>
    public class BundleInfoData
    {
        private int mID;
        private string mBundleName;
        private List<ulong> mAssetIDs;
        private string mPath;
        private string mVersion;
        private int mSize;
        private bool mCache;
        private int mUpdate;
        private long mTimeStamp;
        private int mAsycnVersion;

        /// <summary>
        /// 按VerFile.bytes的列顺序解析：BundleId BundleName AssetIds RelativePath BundleVersion BundleSize useCache Update TimeStamp AsycnVersion
        /// </summary>
        public BundleInfoData(List<FIELD> row)
        {
            // Numeric columns go through Convert, which throws on bad text; in
            // VersionManager.loadConfig that throw ends parsing of the whole file inside its
            // catch.
            mID = Convert.ToInt32(row[0].FieldValueStr);
            mBundleName = row[1].FieldValueStr;
            // Quote and backslash characters are trimmed from both ends, and the rest is split on
            // commas. mAssetIDs is still null here, so ParserAssetIDList creates the list.
            BundleID.ParserAssetIDList(row[2].FieldValueStr.Trim(new char[] { '"', '\\' }), ",", ref mAssetIDs);
            mPath = row[3].FieldValueStr;
            mVersion = row[4].FieldValueStr;
            mSize = Convert.ToInt32(row[5].FieldValueStr);
            // Any nonzero value counts as true.
            mCache = Convert.ToInt32(row[6].FieldValueStr) != 0;
            mUpdate = Convert.ToInt32(row[7].FieldValueStr);
            mTimeStamp = Convert.ToInt64(row[8].FieldValueStr);
            mAsycnVersion = Convert.ToInt32(row[9].FieldValueStr);
        }

        public string GetBundleName() { return mBundleName; }
        public int GetID() { return mID; }
        /// <summary>
        /// Returns the stored list itself, so changes made by the caller show up here.
        /// </summary>
        public List<ulong> GetAssetIDs() { return mAssetIDs; }
        public string GetPath() { return mPath; }
        public string GetVersion() { return mVersion; }
        public int GetSize() { return mSize; }
        public bool GetCache() { return mCache; }
        public int GetUpdate() { return mUpdate; }
        /// <summary>
        /// The update flag is the only value that can change after construction.
        /// </summary>
        public void SetUpdate(int update) { mUpdate = update; }
        public long GetTimeStamp() { return mTimeStamp; }
        public int GetAsycnVersion() { return mAsycnVersion; }
    }
}

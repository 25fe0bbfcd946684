/*
 * Holds one resource bundle's sync record (id, name, asset ids, path, version, size, cache and
 * update flags, timestamp) and derives its resource type and file paths on demand. Each derived
 * property computes its value once and stores it in a private field, so later changes to
 * mBundleName or mRelativePath do not update it.
 */
using System;
using System.Collections.Generic;
using Welrovo.Util;
using UnityEngine;

[Serializable]
public class ResSyncItem {
    public int mBundleId;
    public string mBundleName;
    public List<ulong> mAssetIds;
    public string mRelativePath;
    public string mBundleVersion;
    public int mBundleSize;
    public bool mUseCache;
    public int mUpdate;
    public long mTimestamp;

    public int mAsyncVersion = 9999;

    private string _mBundleDirectoryPath = null;
    /// <summary>
    /// -1 means the type has not been worked out yet.
    /// </summary>
    private int _mResourceType = -1;
    private string _mBundleFilePath = null;

    public int mResourceType
    {
        get
        {
            if (_mResourceType == -1)
            {
                if (!string.IsNullOrEmpty(mBundleName))
                {
                    // The check is a substring match anywhere in the name, so "ui.bytes" gives
                    // XML_JSON_BYTES and "ui" gives ASSETBUNDLE.
                    if (mBundleName.Contains(".xml") || mBundleName.Contains(".bytes"))
                    {
                        _mResourceType = ResType.XML_JSON_BYTES;
                    }
                    else
                    {
                        _mResourceType = ResType.ASSETBUNDLE;
                    }
                }
                else
                {
                    _mResourceType = ResType.ASSETBUNDLE;
                }
            }
            return _mResourceType;
        }
    }

    public string mBundleDirectoryPath
    {
        get
        {
            if (_mBundleDirectoryPath == null)
            {
                // This is plain concatenation, so mRelativePath must supply its own separators.
                _mBundleDirectoryPath = SystemConfig.GetGameAssetBundlePath(true) + mRelativePath;
            }

            return _mBundleDirectoryPath;
        }
    }

    public string mBundleFilePath
    {
        get
        {
            if (_mBundleFilePath == null)
            {
                // The name is appended directly, with no separator added.
                _mBundleFilePath = mBundleDirectoryPath + mBundleName;
            }
            return _mBundleFilePath;
        }
    }
    

    /// <summary>
    /// The cached type and paths are not copied, so the clone computes its own. mAssetIds is
    /// shared, so both objects refer to the same list.
    /// </summary>
    public ResSyncItem Clone()
    {
        return new ResSyncItem
        {
            mBundleId = this.mBundleId,
            mBundleName = this.mBundleName,
            mAssetIds = this.mAssetIds,
            mRelativePath = this.mRelativePath,
            mBundleVersion = this.mBundleVersion,
            mBundleSize = this.mBundleSize,
            mUseCache = this.mUseCache,
            mUpdate = this.mUpdate,
            mTimestamp = this.mTimestamp,
            mAsyncVersion = this.mAsyncVersion,
        };
    }
}

/*
 * Holds the resource server root, the four current GameConfig copies, and the helpers that build
 * URLs and file paths for the update directory (persistentDataPath) and the package directory
 * (streamingAssetsPath).
 */
using UnityEngine;

namespace Welrovo.Util
{
    /// <summary>
    /// 系统配置：资源服务器地址、当前各份Config以及资源目录
    /// </summary>
    public class SystemConfig
    {
        /// <summary>
        /// 资源服务器根地址（ResSyncManager在后面加上Android/或IOS/）
        /// </summary>
        public static string RES_SYNC_STABLE_URL = "http://res-cdn.example/stable/";

        /// <summary>
        /// 保存的VerFile.bytes都经过DES加密
        /// </summary>
        public static bool openDataEncrypt = true;

        public static GameConfig gameConfig = new GameConfig();     //当前游戏使用的配置
        public static GameConfig serverConfig = new GameConfig();   //资源服务器上的配置
        public static GameConfig localConfig = new GameConfig();    //安装包里的配置
        public static GameConfig updateConfig = new GameConfig();   //更新目录里的配置

        /// <summary>
        /// 资源目录的URL：isUpdate为更新目录（persistentDataPath），否则为安装包目录（streamingAssetsPath）
        /// </summary>
        public static string GetSyncResRlativePath(bool isUpdate = true)
        {
            if (isUpdate)
            {
                return "file:///" + Application.persistentDataPath + "/";
            }
            //Android上streamingAssetsPath本身就是URL
            if (Application.platform == RuntimePlatform.Android)
            {
                return Application.streamingAssetsPath + "/";
            }
            // On other platforms the package path is a plain path, so the file prefix is added.
            return "file:///" + Application.streamingAssetsPath + "/";
        }

        /// <summary>
        /// 资源目录的文件路径
        /// </summary>
        public static string GetGameAssetBundlePath(bool isUpdate = true)
        {
            return (isUpdate ? Application.persistentDataPath : Application.streamingAssetsPath) + "/";
        }

        /// <summary>
        /// The VerFile, asset-ID, UI-data and config getters all return this same directory; create
        /// makes the directory first.
        /// </summary>
        public static string GetVerFilePath(bool isUpdate = true, bool create = false)
        {
            string path = GetGameAssetBundlePath(isUpdate);
            if (create)
            {
                CreateDirectory(path);
            }
            return path;
        }

        public static string GetAssetsIDFilePath(bool isUpdate = true, bool create = false)
        {
            return GetVerFilePath(isUpdate, create);
        }

        public static string GetUIDataFilePath(bool isUpdate = true, bool create = false)
        {
            return GetVerFilePath(isUpdate, create);
        }

        public static string GetConfigFilePath(bool isUpdate = true, bool create = false)
        {
            return GetVerFilePath(isUpdate, create);
        }

        /// <summary>
        /// Goes through Utils, which leaves an existing directory alone.
        /// </summary>
        public static void CreateDirectory(string path)
        {
            Utils.CreateDirectory(path);
        }
    }
}

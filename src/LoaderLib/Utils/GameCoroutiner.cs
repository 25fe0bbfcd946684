/*
 * Lazily creates one GameObject that persists across scene loads and holds a GameCoroutiner, so
 * classes such as WWWManager can start coroutines on it.
 */
using UnityEngine;

namespace LoaderLib.Utils
{
    /// <summary>
    /// 为非MonoBehaviour的类运行协程，第一次使用时创建并常驻
    /// </summary>
    public class GameCoroutiner : MonoBehaviour
    {
        private static GameCoroutiner mInstance;

        public static GameCoroutiner Instance
        {
            get
            {
                // Unity treats a destroyed object as false here too, so a destroyed instance is
                // replaced with a new one.
                if (!mInstance)
                {
                    GameObject go = new GameObject("GameCoroutiner");
                    DontDestroyOnLoad(go);
                    mInstance = go.AddComponent<GameCoroutiner>();
                }
                return mInstance;
            }
        }
    }
}

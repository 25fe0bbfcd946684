/*
 * Static device facts captured when the class initializes, plus display limits derived from system
 * memory. The player and particle limits read a saved PlayerPrefs value on first use, then clamp
 * it to the device default on every read. The hide-auto-fight flag is read once and cached. A
 * backing value of -1 means the saved setting has not been read yet.
 */
using UnityEngine;

using Welrovo.Util;


public class MyDeviceInfo
{
    public static int platformId = 0;
    // 设备信息
	public static string device = SystemInfo.deviceModel;
    public static string deviceType = SystemInfo.deviceType.ToString();
	public static int systemMemorySize = SystemInfo.systemMemorySize;
    /// <summary>
    /// Fixed when the class initializes, e.g. "1920*1080".
    /// </summary>
    public static string screen = Screen.width + "*" + Screen.height;
    public static string osVersion = "";
	public static string mno  = "";
	public static string nm   = "";
	public static string did  = "";
	public static string availMemory = "";
	public static string internalAvailSize = "";
	
    static int _maxShowPlayerCount = -1;
    static int _maxShowParticleCount = -1;
    static int _isHidePlayerAutoFight = -1;


	public static int maxShowPlayerCount {
	    get {
	        if (_maxShowPlayerCount < 0) _maxShowPlayerCount = PlayerPrefs.GetInt("SETTING_PLAYER_COUNT", -1); 
	        // With 2048 MB the default is 15, so a saved 18 becomes 15, a saved 12 stays, and a
	        // missing key (-1) becomes 15. Assigned values are clamped the same way on the next
	        // read.
	        if (_maxShowPlayerCount < 0 || _maxShowPlayerCount > getDefaultMaxShowPlayerCountByDevice()) _maxShowPlayerCount = getDefaultMaxShowPlayerCountByDevice();
	        return _maxShowPlayerCount;
	    }
        set { _maxShowPlayerCount = value; }
	}
    /// <summary>
    /// Memory is in MB, so exactly 2560 falls in the 15 tier and exactly 1536 in the 10 tier.
    /// </summary>
    public static int getDefaultMaxShowPlayerCountByDevice() {
        if (systemMemorySize > 2560) return 20;
        if (systemMemorySize > 1536) return 15;
        return 10;
    }
	
    public static int maxShowParticleCount
    {
        get
        {
            if (_maxShowParticleCount < 0) _maxShowParticleCount = PlayerPrefs.GetInt("SETTING_PARTICLE_COUNT", -1);
            if (_maxShowParticleCount < 0 || _maxShowParticleCount > getDefaultMaxShowParticleCountByDevice()) _maxShowParticleCount = getDefaultMaxShowParticleCountByDevice();
            return _maxShowParticleCount;
        }
        set
        {
            int oldMaxShowParticleCount = _maxShowParticleCount;
            _maxShowParticleCount = value;
            // Raises the event only when the value really changes.
            if (oldMaxShowParticleCount != value) CocoEventDispatcher.TriggerEvent(CocoGlobalEvent.UPDATE_SHOW_PLAYER_COUNT);
        }
    }
    public static int getDefaultMaxShowParticleCountByDevice()
    {
        if (systemMemorySize > 2560) return 150;
        if (systemMemorySize > 1536) return 100;
        return 50;
    }


    public static bool isHidePlayerAutoFight {
        get {
            // A missing key reads as 0, meaning not hidden. The setter changes only this cache.
            if (_isHidePlayerAutoFight == -1) _isHidePlayerAutoFight = PlayerPrefs.GetInt("SETTING_HIDE_PLAYER_AUTO_FIGHT", 0);
            return _isHidePlayerAutoFight == 1; 
        }
        set {
            if (value)
            {
                _isHidePlayerAutoFight = 1;
            }
            else
            {
                _isHidePlayerAutoFight = 0;
            }
        }
    }
    public static int sceneHideType = 0;
}

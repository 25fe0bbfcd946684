/*
 * Forwards the debug-mode, initialisation and platform-entry requests to native functions linked
 * into the iOS player. Each public wrapper returns without doing anything on any other runtime
 * platform.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class CoSdkConector
{


	[DllImport("__Internal")]
	private static extern void _SetDebugMode();

	[DllImport("__Internal")]
	private static extern void _Init(int appid,string appKey);

	[DllImport("__Internal")]
	private static extern void _EnterPlatform();



	public static void SetDebugMode(){
		if (Application.platform != RuntimePlatform.IPhonePlayer) {
			return;
		}
		_SetDebugMode();
	}


	public static void Init(int appid,string appKey){
		if (Application.platform != RuntimePlatform.IPhonePlayer) {
			return;
		}
		_Init(appid, appKey);
	}

	public static void EnterPlatform(){
		if (Application.platform != RuntimePlatform.IPhonePlayer) {
			return;
		}
		_EnterPlatform();
	}

}

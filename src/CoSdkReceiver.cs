/*
 * Receives comma-separated callback strings from the iOS side and picks the event from the first
 * token. A successful login passes the rest of the text to FNSdk.Instance(), a failed login runs
 * its fail callback, and both logout and switching accounts call Reboot.
 */
using System;
using UnityEngine;
using MiniJSON;
public class CoSdkReceiver : MonoBehaviour {
	
	private const string loginComplete = "LoginComplete";
	private const string loginFail = "LoginFail";
	private const string logout = "Logout";
	private const string switchUser = "SwitchUser";

	
	
	/// <summary>
	/// ios回调
	/// </summary>
	/// <param name="param">Param. 传过来的参数</param>
	public void IAPCallback (string param){
		string[] callbackArr = param.Split(',');
		if(callbackArr.Length<=0){
			return;
		}
		string callbackStr =  callbackArr[0];
		if(callbackStr.Equals(loginComplete)){//登录成功
			// For "LoginComplete,abc" the text after the name and its comma, "abc", is passed on;
			// a bare "LoginComplete" passes an empty string.
			LoginComplete(param.Length > callbackStr.Length ? param.Substring(callbackStr.Length + 1) : "");
		}else if(callbackStr.Equals(loginFail)){//登录失败
			LoginFail();
		}else if(callbackStr.Equals(logout)){//退出登录成功 
			Logout();
		}else if(callbackStr.Equals(switchUser)){//切换帐号
			SwitchUser();
		}
	}


	private void LoginComplete(string msg){
		FNSdk.Instance().runLoginCompleteCallback(msg);
	}
	
	private void LoginFail(){
		FNSdk.Instance().runLoginFailCallback();
	}
	
	private void Logout(){
		FNSdk.Instance().Reboot();
	}
	
	private void SwitchUser(){
		FNSdk.Instance().Reboot();
	}


}

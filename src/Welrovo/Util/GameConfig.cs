/*
 * Plain data holder with public fields and defaults and no logic. assetType defaults to "BIG", and
 * the test server pair sits beside the regular one.
 */
namespace Welrovo.Util
{
	/**
	 * 启动游戏时的配置信息
	 * 包含加载的游戏版本、是否调试模式、是否生产测试地址
	 */	
	public class GameConfig
	{
		public int gameVersion 						= 0;
		public string gameVersionMsg					= "";	//显示在登录界面的版本描述
		public string serverIP                        = "";   //服务端IP地址
		public int serverPort						= 0;    //服务端端口
		public string serverIP_test					= "";   //服务端IP地址
		public int serverPort_test					= 0;    //服务端端口
		public bool isDebug							= false;//是否为开发模式
        public string assetType                     = "BIG";
	}
}

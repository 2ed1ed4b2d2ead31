// Stand-in for the Yodo1 SDK's social network kinds: only the names the game uses.
namespace Yodo1SDK.KRSNS
{
	public enum KRSNSType { GameCenter, Facebook, Sina, SinaWeibo, WEIBO, WECHAT }
}

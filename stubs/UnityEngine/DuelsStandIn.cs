// Stand-in for the Unity engine (UnityEngine.dll): the device's network reachability that the duel screens read; the stand-in's device is always on its network (the servers answer on loopback).
namespace UnityEngine
{
	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public static partial class Application
	{
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
	}
}

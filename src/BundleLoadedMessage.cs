/// <summary>Broadcast down the control tree when AssetBundleManager has finished loading bundles and scenes.</summary>
public class BundleLoadedMessage
{
}

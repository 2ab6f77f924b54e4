/*
 * Reads build information from an XML file once and caches it, and writes it back to the same
 * path.
 */
namespace Achievements
{
    public class VersionInfo
    {
        private const string VersionFilePath = "Assets/Resources/__VERSION__.txt";
        private static XmlBuildInfo buildInfo;

        public static XmlBuildInfo GetBuildInfo()
        {
            // In the editor it returns null before touching the cache.
            if (UnityEngine.Application.isEditor)
            {
                global::App.Core.Global.LogError("VersionInfo.ReadVersion is not available in editor mode", null);
                return null;
            }
            if (buildInfo != null)
            {
                return buildInfo;
            }
            buildInfo = XmlTools.LoadXml<XmlBuildInfo>("Assets/Resources/__VERSION__.txt", true);
            // A failed load leaves the cache null, so the next call tries to load again.
            if (buildInfo != null)
            {
                return buildInfo;
            }
            global::App.Core.Global.LogError("VersionInfo.ReadVersion failed", null);
            return null;
        }

        public static string SaveBuildInfo(XmlBuildInfo info)
        {
            XmlTools.SaveXml("Assets/Resources/__VERSION__.txt", info);
            return "Assets/Resources/__VERSION__.txt";
        }
    }
}

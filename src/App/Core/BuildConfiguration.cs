/*
 * Extension method scanning a build-target array linearly, true on the first equal entry.
 */
namespace App.Core {
    public static class BuildTargetExtensions {
        public static bool Contains(this MagicBuildTarget[] buildTarget, MagicBuildTarget bt) {
            foreach(MagicBuildTarget bt2 in buildTarget) if(bt2 == bt) return true;
            return false;
        }
    }
}

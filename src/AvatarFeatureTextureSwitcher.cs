/*
 * Texture switcher tagged with the avatar feature it belongs to.
 */
using CustomAvatar;

public class AvatarFeatureTextureSwitcher : TextureSwitcher
{
    public FeatureId Id = FeatureId.END;
}

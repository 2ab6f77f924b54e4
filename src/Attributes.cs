/*
 * Attribute storing the platform list given to its constructor as Platforms.
 */
using System;
using App.Core;

[ObfuscatorSkipFields]
[ObfuscatorSkipType]
[ObfuscatorSkipProperties]
public class OptionalField : Attribute {
    public MagicPlatform[] Platforms;
    public OptionalField(params MagicPlatform[] platforms) {
        Platforms = platforms;
    }
}

/// <summary>The visibility that an obfuscator rule covers (see ObfuscatorAttribute.ScopeName).</summary>
public enum AccessLevel
{
    /// <summary>
    /// As the first member, none is 0, the default of an unset field.
    /// </summary>
    none,
    relative,
    all,
    any
}

/*
 * Family of marker attributes whose public flags and scope say which names are to be left
 * unchanged. Subclasses narrow where they may be applied through AttributeUsage. Classes without
 * AttributeUsage inherit it from their base, or get the default when no base declares it: any
 * target, once per target, inherited. OptionalField carries the field, type and property variants.
 */
using System;
using UnityEngine;
using App.Core;

/// <summary>
/// By default Fields and Properties are set while Methods and Derivates are not.
/// </summary>
public class ObfuscatorSkipTypeAttribute : ObfuscatorAttribute {
    public bool Methods;
    public bool Fields = true;
    public bool Derivates;
    public bool Properties = true;

    public ObfuscatorSkipTypeAttribute() { }
}

/// <summary>
/// Clears the two flags that the base sets, so every flag starts false.
/// </summary>
public class ObfuscatorSkipTypeNameAttribute : ObfuscatorSkipTypeAttribute {
    public ObfuscatorSkipTypeNameAttribute() {
        Fields = false;
        Properties = false;
    }
}

/// <summary>
/// Classes only, at most once per class, and inherited by subclasses.
/// </summary>
[AttributeUsage( AttributeTargets.Class, AllowMultiple = false, Inherited = true )]
public class ObfuscatorSkipMonoBehaviourAttribute : ObfuscatorAttribute {

    public ObfuscatorSkipMonoBehaviourAttribute() { }
}

[AttributeUsage( AttributeTargets.Class, AllowMultiple = false, Inherited = true )]
public class ObfuscatorSkipXmlTypeAttribute : ObfuscatorAttribute {
    public ObfuscatorSkipXmlTypeAttribute() { }
}

/// <summary>
/// Derivates is the only setting added to the base.
/// </summary>
public class ObfuscatorSkipMonoWarningAttribute : ObfuscatorAttribute {
    public bool Derivates;

    public ObfuscatorSkipMonoWarningAttribute() { }
}

public class ObfuscatorSkipAttributeWarningAttribute : ObfuscatorAttribute {
    public bool Derivates;

    public ObfuscatorSkipAttributeWarningAttribute() { }
}

public class ObfuscatorSkipXmlEntriesWarningAttribute : ObfuscatorAttribute {
    public bool Derivates;

    public ObfuscatorSkipXmlEntriesWarningAttribute() { }
}

/// <summary>
/// Recursively is the only setting added to the base.
/// </summary>
[AttributeUsage( AttributeTargets.Class, AllowMultiple = false, Inherited = true )]
public class ObfuscatorSkipNamespaceAttribute : ObfuscatorAttribute {
    public bool Recursively;

    public ObfuscatorSkipNamespaceAttribute() { }
}

public class ObfuscatorSkipInsideClassAttribute : ObfuscatorAttribute {
    /// <summary>
    /// The default AccessLevel.all is what ScopeName renders as "public".
    /// </summary>
    public AccessLevel Scope = AccessLevel.all;

    public ObfuscatorSkipInsideClassAttribute() { }
}

/// <summary>
/// The field, property and method variants differ only in the single member kind they may target.
/// </summary>
[AttributeUsage( AttributeTargets.Field )]
public class ObfuscatorSkipFieldAttribute : ObfuscatorSkipInsideClassAttribute {
}
[AttributeUsage( AttributeTargets.Property )]
public class ObfuscatorSkipPropertyAttribute : ObfuscatorSkipInsideClassAttribute {
}
[AttributeUsage( AttributeTargets.Method )]
public class ObfuscatorSkipMethodAttribute : ObfuscatorSkipInsideClassAttribute {
}

/// <summary>
/// Class-level forms allow several instances, so different Scope values can be stacked on one
/// class.
/// </summary>
[AttributeUsage( AttributeTargets.Class, AllowMultiple = true, Inherited = true )]
public class ObfuscatorSkipFieldsAttribute : ObfuscatorSkipFieldAttribute {
}
[AttributeUsage( AttributeTargets.Class, AllowMultiple = true, Inherited = true )]
public class ObfuscatorSkipPropertiesAttribute : ObfuscatorSkipPropertyAttribute {
}
[AttributeUsage( AttributeTargets.Class, AllowMultiple = true, Inherited = true )]
public class ObfuscatorSkipMethodsAttribute : ObfuscatorSkipMethodAttribute {
}

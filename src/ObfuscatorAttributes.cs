/*
 * Base attribute holding a comment, a regular expression and a wildcard pattern. Static helpers
 * rewrite nested type names, and ToString trims the class name. GetPattern picks which pattern
 * text applies, and ScopeName maps access levels to keyword strings.
 */
using System;
using UnityEngine;
using App.Core;

public class ObfuscatorAttribute : Attribute {
    public string Comment;
    public string RegEx;
    public string Wild;

    public ObfuscatorAttribute() { }

    public static string NormalizeNestedName(string typeName) {
        // Example: "Outer+Inner" becomes "Outer/Inner".
        typeName = typeName.Replace( '+', '/' );
        return typeName;
    }

    public override string ToString() {
        string name = GetType().Name;
        return name.Substring( 0, name.Length - 9 );
    }

    public string GetPattern( string currentName ) {
        // RegEx wins and is anchored at the start with "^". Otherwise Wild is used if set, and
        // otherwise the current name is returned as is.
        return string.IsNullOrEmpty( RegEx ) ? ( string.IsNullOrEmpty( Wild ) ? currentName : Wild ) : ( "^" + RegEx );
    }

    public static string ScopeName( AccessLevel scope ) {
        switch( scope ) {
        case AccessLevel.none: return "private";
        case AccessLevel.relative: return "protected";
        case AccessLevel.all: return "public";
        case AccessLevel.any: return "*";
        }
        // Values not listed above also map to "*".
        return "*";
    }
}

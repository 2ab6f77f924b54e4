/*
 * Declares an empty component type with no fields, properties or methods.
 */
using UnityEngine;


[ObfuscatorSkipTypeAttribute(Fields = true, Properties = true, Methods = true)]
public class TextureAtlasForbiddenTag : MonoBehaviour
{
}

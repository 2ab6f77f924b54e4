using System;

/// <summary>The field number under which a protobuf subtype is registered with its parent contract.
/// The protobuf-net build that the game was written against had this as ProtoContract's IdForParent;
/// protobuf-net 3 has no such property, so the contracts name it beside [ProtoContract].</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class IdForParentAttribute : Attribute
{
	/// <summary>
	/// At most one per class and not inherited, so every subtype must declare its own field number.
	/// </summary>
	public readonly int IdForParent;

	public IdForParentAttribute(int idForParent)
	{
		IdForParent = idForParent;
	}
}

using System;

namespace App.Core
{
	/// <summary>The field number under which a protobuf subtype is registered with its parent ([IdForParent]); 0 when none is set.</summary>
	public static class ProtoContractIds
	{
		public static int IdForParent(Type type)
		{
			object[] attributes = type.GetCustomAttributes(typeof(IdForParentAttribute), false);
			return attributes.Length == 0 ? 0 : ((IdForParentAttribute)attributes[0]).IdForParent;
		}
	}
}

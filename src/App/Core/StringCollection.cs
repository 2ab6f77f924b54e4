/*
 * Protobuf contracts for a string database: a list of sets, each pairing key-value strings with
 * attribute filters that decide whether the set applies to a given attribute lookup.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using ProtoBuf;


namespace App.Core
{
	[ProtoContract()]
	class StringSet
	{
		/// <summary>
		/// ProtoMember numbers identify fields in serialized data, so changing them breaks reading
		/// data written earlier.
		/// </summary>
		[ProtoMember( 1 )]
		public StringAttributes Attributes = new StringAttributes();
		[ProtoMember( 2 )]
		public Dictionary< string, string > Values = new Dictionary< string, string >();
	}

	[ProtoContract()]
	class StringAttributes
	{
		[ProtoContract()]
		public class AttributeFilter
		{
			[ProtoMember( 1 )]
			public string Key;
			[ProtoMember( 2 )]
			public string Value;
		}

		[ProtoMember( 1 )]
		public List< AttributeFilter > Filters = new List< AttributeFilter >();

		public void AddFilter( string attribute, string value )
		{
			Filters.Add( new AttributeFilter { Key = attribute, Value = value } );
		}

		/// <summary>
		/// A filter passes when its key is absent from lookup or its value is "*"; otherwise the
		/// lookup value must be non-empty and match exactly. With filter lang=de, lookup lang=de
		/// passes, lang=fr fails, and a lookup without lang passes; no filters means compatible.
		/// </summary>
		public bool IsCompatible( Dictionary< string, string > lookup )
		{
			foreach( var atVal in Filters )
			{
				string val;
				if( !lookup.TryGetValue( atVal.Key, out val ) ) // no default value
					continue;

				// Wildcard matches everything
				if (atVal.Value.Equals ("*"))
					continue;
				
				// Exclusive filter was defined
				if( String.IsNullOrEmpty( val ) ) {
					Global.LogError( "StringAttributes.IsCompatible: filterValue is empty for " + atVal.Key, null );
					return false;
				}

				// Check for match
				if (!val.Equals (atVal.Value))
					return false;
			}

			return true;
		}
	}

	[ProtoContract()]
	class StringDatabase
	{
		[ProtoMember( 1 )]
		public List< StringSet > Sets = new List< StringSet >();
	}
}

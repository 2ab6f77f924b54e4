/*
 * A nullable wrapper for value types that serializes to both XML and protobuf, holding the value
 * boxed in an object field that is null when empty. Protobuf sees only the Box property, which
 * wraps a present value in a ValueBox so an absent one writes no member. XML writes an xsi:nil
 * attribute when empty and the value's ToString text otherwise, and reads back only bool and int.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using ProtoBuf;

namespace App.Configuration
{
	[ProtoContract]
	public struct NullableValue<T> : IXmlSerializable where T : struct
	{
		/// <summary>
		/// Holds a boxed T or null, so a default struct is empty.
		/// </summary>
		private object mObject;

		public NullableValue( T? value )
		{
			mObject = value;
		}

		[ProtoMember( 1 )]
		public ValueBox Box
		{
			get
			{
				if ( HasValue() )
				{
					return new ValueBox {Value = GetRawValue()};
				}

				return null;
			}
			set
			{
				if ( value == null )
				{
					mObject = null;
				}
				else
				{
					mObject = value.Value;
				}
			}
		}

		public bool HasValue()
		{
			return mObject != null;
		}

		public static NullableValue<T> Empty()
		{
			return new NullableValue<T>();
		}

		public T? ToNullable()
		{
			return mObject == null ? null : (T?)mObject;
		}

		public void SetNullable( T? value )
		{
			mObject = value;
		}

		/// <summary>
		/// Throws when empty, since null cannot be unboxed to T.
		/// </summary>
		public T GetRawValue()
		{
			return (T)mObject;
		}

		public void SetValue( T value )
		{
			mObject = value;
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml( System.Xml.XmlReader reader )
		{
			string nilAttribute = reader.GetAttribute( "xsi:nil" );
			// Any nil value other than "true" counts as a present value.
			if ( string.IsNullOrEmpty( nilAttribute ) || nilAttribute != "true" )
			{
				string content = reader.ReadString();

				if ( typeof( T ) == typeof( bool ) )
				{
					mObject = bool.Parse( content );
				}
				else if ( typeof( T ) == typeof( int ) )
				{
					mObject = int.Parse( content );
				}
				else
				{
					throw new NotImplementedException( "MagicNullable<T> cannot handle type T " + typeof( T ) );
				}
			}
			else
			{
				mObject = null;
			}

			// Moves the reader on after the element's content, in both the value and nil cases.
			reader.Read();
		}

		public void WriteXml( System.Xml.XmlWriter writer )
		{
			if ( mObject == null )
			{
				writer.WriteAttributeString( "xsi", "nil", XmlSchema.InstanceNamespace, "true" );
			}
			else
			{
				// A bool writes "True" or "False", which bool.Parse reads back case-insensitively.
				writer.WriteString( mObject.ToString() );
			}
		}

		public override bool Equals( System.Object obj )
		{
			if ( System.Object.ReferenceEquals( null, obj ) )
			{
				return false;
			}
			// Only another NullableValue<T> can be equal; a boxed T or T? returns false here,
			// unlike operator==.
			if ( obj.GetType() != typeof( NullableValue<T> ) )
			{
				return false;
			}

			return EqualsValue( (NullableValue<T>)obj );
		}

		public override int GetHashCode()
		{
			// Empty wrappers hash to 0, in line with Equals treating two empty wrappers as equal.
			return mObject != null ? mObject.GetHashCode() : 0;
		}

		public bool EqualsValue( NullableValue<T> other )
		{
			return object.Equals( other.mObject, mObject );
		}

		public T GetValueOrDefault()
		{
			if ( !HasValue() )
			{
				return new T();
			}

			return (T)mObject;
		}

		public void Clear()
		{
			mObject = null;
		}

		/// <summary>
		/// An empty wrapper never equals any T, so == and != always give opposite results.
		/// </summary>
		public static bool operator==( NullableValue<T> a, T b )
		{
			if ( !a.HasValue() )
			{
				return false;
			}

			return a.GetRawValue().Equals( b );
		}

		public static implicit operator NullableValue<T>( T t )
		{
			return new NullableValue<T>( t );
		}

		public static bool operator!=( NullableValue<T> a, T b )
		{
			if ( !a.HasValue() )
			{
				return true;
			}

			return !a.GetRawValue().Equals( b );
		}

		[ProtoContract]
		public class ValueBox
		{
			[ProtoMember( 1 )]
			public T Value;
		}
	}// struct NullableValue
}

/*
 * A name/integer pair used as a comparable, serializable value. Equality and hashing depend only
 * on Value.
 */
using System;
using System.Xml.Serialization;

namespace VallaZa.Wpf.Crm2011.Models
{
	[Serializable]
	public class ValueReference
	{
		[XmlAttribute]
		public string Name
		{
			get;
			set;
		}

		[XmlAttribute]
		public int Value
		{
			get;
			set;
		}

		public ValueReference()
		{
			
		}

		public ValueReference(string name, int id)
		{
			Name = name;
			Value = id;
		}

		/// <summary>
		/// Two references with the same Value and different Names are equal. Objects that are not
		/// ValueReference fall back to reference equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is ValueReference)
			{
				return (obj as ValueReference).Value == Value;
			}
			return base.Equals(obj);
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Hashes Value only, which matches Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}
	}
}

/*
 * Holds a property's name, type and value together as one mutable record, all three set by the
 * constructor.
 */
using System;
using System.Windows;

namespace Apex.MVVM
{
	public class NotifyingProperty
	{
		public string Name { get; set; }
		public Type Type { get; set; }
		public object Value { get; set; }

		public NotifyingProperty(string name, Type type, object value)
		{
			this.Name = name;
			this.Type = type;
			this.Value = value;
		}
	}
}

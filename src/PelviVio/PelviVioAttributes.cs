/*
 * Declares a field-level marker PropertyAttribute with no data, and a class attribute that stores
 * one integer order exposed through Order.
 */
using System;
using UnityEngine;

namespace PelviVio
{
	[AttributeUsage(AttributeTargets.Field)]
	public class EnumFlagsAttribute : PropertyAttribute 
	{
		public EnumFlagsAttribute() {}
	}

	/// <summary>
	/// Inherited = true means subclasses also report this order when attributes are looked up with
	/// inheritance.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class ScriptExecutionOrderAttribute : Attribute
	{
		private int _order;

		public ScriptExecutionOrderAttribute(int order)
		{
			_order = order;
		}

		public int Order
		{
			get { return _order; }
		}
	}
}

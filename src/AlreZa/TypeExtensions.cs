/*
 * Walks a type's base-class chain up to object, comparing each generic step by its open
 * definition, to test whether the type derives from an unbound generic like List<> or to get the
 * matching closed base.
 */
using System;

namespace AlreZa
{
	public static class TypeExtensions
	{
		public static bool IsSubclassOfRawGeneric(this Type type, Type generic)
		{
			// A type never counts as its own subclass here, whereas GetBaseTypeRawGeneric returns
			// it as is.
			if (type == generic)
				return false;
			while (type != null && type != typeof(object))
			{
				Type cur = type.IsGenericType ? type.GetGenericTypeDefinition() : type;
				if (generic == cur)
				{
					return true;
				}
				type = type.BaseType;
			}
			return false;
		}

		public static Type GetBaseTypeRawGeneric(this Type type, Type generic)
		{
			if (type == generic)
				return type;
			while (type != null && type != typeof(object))
			{
				Type cur = type.IsGenericType ? type.GetGenericTypeDefinition() : type;
				if (generic == cur)
				{
					return type;
				}
				type = type.BaseType;
			}
			return null;
		}
	}
}

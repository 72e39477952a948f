/*
 * Reads and writes an object's properties and fields by name through reflection, and checks
 * whether an object's public properties match those declared on a given type. The match is checked
 * by name, exact property type and read/write access. The getters return null or default when the
 * target or the member is absent rather than throwing, but the cast to T can still throw when the
 * stored value has another type.
 */
using System;
using System.Linq;
using System.Reflection;

namespace EVTARA.FIT.DotNetCommons
{
	public static class Reflector
	{
		/// <summary>
		/// Returns true only if every public property of interfaceType has a same-named property on
		/// the target's runtime type that passes the per-property check below; the loop stops at
		/// the first mismatch. A type with no properties yields true. ToDictionary throws when two
		/// properties share a name, as overloaded indexers do.
		/// </summary>
		public static bool VerifyInterfaceImpl(object target, Type interfaceType)
		{
			if(target == null)
				throw new ArgumentNullException();

			var targetType = target.GetType();

			bool equivalent = true;

			var interfaceProperties = interfaceType.GetProperties().ToDictionary(p => p.Name);
			var targetProperties = targetType.GetProperties().ToDictionary(p => p.Name);

			foreach(string name in interfaceProperties.Keys)
			{
				// Plain assignment is enough here because any false result ends the loop before
				// the next name is checked.
				equivalent = targetProperties.ContainsKey(name);
				if(equivalent)
				{
					var intProp = interfaceProperties[name];
					var targProp = targetProperties[name];
					equivalent &= VerifyInterfaceImpl(intProp, targProp);
				}

				if(!equivalent)
					break;
			}

			return equivalent;
		}

		/// <summary>
		/// Types must be identical: an interface property of type object against a target property
		/// of type string gives false. Access is checked in one direction only, so a read-only
		/// interface property accepts a read-write target.
		/// </summary>
		public static bool VerifyInterfaceImpl(PropertyInfo intProp, PropertyInfo targProp)
		{
			bool equivalent = true;

			equivalent &= (intProp.PropertyType == targProp.PropertyType);

			if(intProp.CanRead)
				equivalent &= targProp.CanRead;

			if(intProp.CanWrite)
				equivalent &= targProp.CanWrite;

			return equivalent;
		}

		/// <summary>
		/// The class constraint allows returning null for a null target or an unknown name; a value
		/// that isn't a T makes the cast throw InvalidCastException.
		/// </summary>
		public static T GetProperty<T>(object target, string propertyName) where T : class
		{
			if(target == null)
				return null;

			var pInfo = target.GetType().GetProperty(propertyName);
			object value = (pInfo != null) ? pInfo.GetValue(target, null) : null;

			return (T)value;
		}

		/// <summary>
		/// Returns false only for a null target or a missing public property; SetValue can still
		/// throw, for example when the property has no setter or value has the wrong type.
		/// </summary>
		public static bool SetProperty<T>(object target, string propertyName, T value)
		{
			if(target == null)
				return false;

			var pInfo = target.GetType().GetProperty(propertyName);

			if(pInfo == null)
				return false;

			pInfo.SetValue(target, value, null);
			return true;
		}

		/// <summary>
		/// Unlike the class-constrained overload, this works for value types and reports a miss
		/// through success instead of a null result.
		/// </summary>
		public static T GetProperty<T>(object target, string propertyName, out bool success)
		{
			PropertyInfo pInfo = null;

			success = target != null;
			if(success)
				pInfo = target.GetType().GetProperty(propertyName);

			// Safe to overwrite: when target is null, pInfo is still null, so success stays false.
			success = (pInfo != null);

			if(success)
				return (T)pInfo.GetValue(target, null);

			return default(T);
		}

		public static T GetPrivateField<T>(object target, string fieldName)
		{
			if(target == null)
				return default(T);

			// Only fields declared on the runtime type itself are found; private fields declared
			// on a base class are not returned by this lookup.
			var fInfo = target.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
			return (fInfo != null) ? ((T)fInfo.GetValue(target)) : default(T);
		}

		public static T GetPrivateProperty<T>(object target, string propertyName) where T : class
		{
			if(target == null)
				return null;

			var pInfo = target.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic);
			return (pInfo != null) ? ((T)pInfo.GetValue(target, null)) : null;
		}

		public static bool SetPrivateProperty<T>(object target, string propertyName, T value)
		{
			if(target == null)
				return false;

			var pInfo = target.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic);
			if(pInfo != null)
			{
				pInfo.SetValue(target, value, null);
				return true;
			}
			else
				return false;
		}
	}
}

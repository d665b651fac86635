using System;
using System.Reflection;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Copying the state of objects.
	/// </summary>
	public static class ObjectUtils
	{
		private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		/// <summary>
		/// A shallow copy: the fields are copied, the objects they refer to are shared.
		/// </summary>
		public static T CloneShallow<T>(T item)
		{
			return item == null ? item : (T)memberwiseClone.Invoke(item, null);
		}

		/// <summary>
		/// Copies into target every public property that it can set and that source has under the
		/// same name with a value of a fitting type (source may be of another type, such as a view
		/// model of the item). False when there is no source.
		/// </summary>
		public static bool DefaultCopyStateFrom(object target, object source)
		{
			if (target == null || source == null)
			{
				return false;
			}
			foreach (PropertyInfo targetProperty in target.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				if (!targetProperty.CanWrite || targetProperty.GetSetMethod() == null || targetProperty.GetIndexParameters().Length > 0)
				{
					continue;
				}
				PropertyInfo sourceProperty = source.GetType().GetProperty(targetProperty.Name, BindingFlags.Instance | BindingFlags.Public);
				if (sourceProperty == null || !sourceProperty.CanRead || sourceProperty.GetIndexParameters().Length > 0
					|| !targetProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
				{
					continue;
				}
				targetProperty.SetValue(target, sourceProperty.GetValue(source, null), null);
			}
			return true;
		}
	}
}

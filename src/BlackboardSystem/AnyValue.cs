/*
 * Turns a stored int, float, bool or Vector3 into the requested type T: each As method handles the
 * number and bool crossings itself and hands any other target to Convert, which allows only the
 * same type or a string.
 */
namespace BlackboardSystem;

using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Conversions of the stored numbers and vectors to the requested type.
/// </summary>
public partial struct AnyValue
{
	private T AsInt<T>(int value)
	{
		if (typeof(T) == typeof(float)) return (T)(object)(float)value;
		if (typeof(T) == typeof(bool)) return (T)(object)(value != 0);
		return Convert<T, int>(value);
	}

	private T AsFloat<T>(float value)
	{
		// The cast truncates toward zero, so 2.7 gives 2 and -2.7 gives -2.
		if (typeof(T) == typeof(int)) return (T)(object)(int)value;
		if (typeof(T) == typeof(bool)) return (T)(object)(value != 0f);
		return Convert<T, float>(value);
	}

	private T AsBool<T>(bool value)
	{
		if (typeof(T) == typeof(int)) return (T)(object)(value ? 1 : 0);
		if (typeof(T) == typeof(float)) return (T)(object)(value ? 1f : 0f);
		return Convert<T, bool>(value);
	}

	private T AsVector3<T>(Vector3 value) => Convert<T, Vector3>(value);

	private static T Convert<T, TValue>(TValue value)
	{
		if (value is T same) return same;
		// Formatted with the invariant culture, so 1.5f becomes "1.5" on any locale; any other
		// target type throws.
		if (typeof(T) == typeof(string)) return (T)(object)System.Convert.ToString(value, CultureInfo.InvariantCulture);
		throw new NotSupportedException(string.Format("Not supported value type: {0}", typeof(T)));
	}
}

/*
 * Helpers that write a new value into a field by reference only when it differs from the current
 * one, returning whether anything changed so callers can act only on a real change. SetColor
 * compares the four components exactly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal static class SetPropertyUtility
{
	public static bool SetColor(ref Color currentValue, Color newValue)
	{
		if (currentValue.r == newValue.r && currentValue.g == newValue.g && currentValue.b == newValue.b && currentValue.a == newValue.a)
		{
			return false;
		}
		currentValue = newValue;
		return true;
	}

	public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
	{
		if (EqualityComparer<T>.Default.Equals(currentValue, newValue))
		{
			return false;
		}
		currentValue = newValue;
		return true;
	}

	public static bool SetClass<T>(ref T currentValue, T newValue) where T : class
	{
		// Two nulls count as equal; otherwise currentValue.Equals decides, so a null current value
		// with a non-null new one is a change.
		if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
		{
			return false;
		}
		currentValue = newValue;
		return true;
	}
}

using System;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Util
{
	/// <summary>
	/// Logs a warning naming the field when it is null (a destroyed Unity object counts as null).
	/// </summary>
	public static void WarnIfObjectNull<T>(Expression<Func<T>> fieldExpression)
	{
		object value = fieldExpression.Compile(true)();
		bool isNull = value is UnityEngine.Object unityObject ? unityObject == null : value == null;
		if (isNull)
		{
			MemberExpression member = (MemberExpression)fieldExpression.Body;
			Debug.LogWarning(member.Member.DeclaringType.Name + "." + member.Member.Name + " is null");
		}
	}

	public static float Random(float min, float max)
	{
		return UnityEngine.Random.Range(min, max);
	}

	/// <summary>
	/// Max is exclusive.
	/// </summary>
	public static int Random(int min, int max)
	{
		return UnityEngine.Random.Range(min, max);
	}

	public static void Shuffle<T>(T[] array)
	{
		for (int i = array.Length - 1; i > 0; i--)
		{
			int j = Random(0, i + 1);
			T temp = array[i];
			array[i] = array[j];
			array[j] = temp;
		}
	}

	public static string GetCurrentSceneNameKey()
	{
		return SceneManager.GetActiveScene().name;
	}

	public static bool IsThisTheFirstSceneWeLoaded()
	{
		return P_GameManager.instance.m_IsFirstSceneWeLoaded;
	}
}

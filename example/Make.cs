using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Shorthands for the scene code: objects made and their fields set as a scene file holds them.
/// </summary>
public static class Make
{
	public static readonly AnimationCurve PopCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.7f, 1.1f), new Keyframe(1f, 1f));

	public static GameObject Obj(string name, Transform parent, float x = 0f, float y = 0f, params Type[] components)
	{
		GameObject go = new GameObject(name, components);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = new Vector3(x, y, 0f);
		return go;
	}

	/// <summary>Adds the component and sets its fields: pairs of field name and value.</summary>
	public static T Add<T>(GameObject go, params object[] fields) where T : Component
	{
		return Host.Set(go.AddComponent<T>(), fields);
	}

	public static GameObject UI(string name, Transform parent)
	{
		return Obj(name, parent, 0f, 0f, typeof(RectTransform));
	}

	/// <summary>A UI group: a panel shown and hidden through its CanvasGroup.</summary>
	public static T Group<T>(string name, Transform parent, bool activeOnStartup, params object[] fields) where T : UIGroup
	{
		T group = Add<T>(UI(name, parent), "m_ActiveOnStartup", activeOnStartup, "m_TransitionAnim", PopCurve);
		return Host.Set(group, fields);
	}

	public static UIGroup Group(string name, Transform parent, bool activeOnStartup)
	{
		return Group<UIGroup>(name, parent, activeOnStartup);
	}

	public static Text Text(string name, Transform parent, string text = "")
	{
		Text label = UI(name, parent).AddComponent<Text>();
		label.text = text;
		return label;
	}

	public static Button Button(string name, Transform parent, UnityAction onClick = null)
	{
		Button button = UI(name, parent).AddComponent<Button>();
		if (onClick != null)
		{
			button.onClick.AddListener(onClick);
		}
		return button;
	}

	public static ParticleSystem Particles(string name, Transform parent)
	{
		return Obj(name, parent).AddComponent<ParticleSystem>();
	}

	/// <summary>The live component of that type on the object of that name.</summary>
	public static T Find<T>(string name) where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectsOfType<T>().First(c => c.name == name);
	}
}

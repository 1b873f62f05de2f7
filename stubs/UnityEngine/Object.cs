// Stand-in for the Unity engine (UnityEngine), not Unity's code: objects, components and the
// transform hierarchy, with only the members the game's scripts call. Host.cs runs them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool m_Destroyed;
		private string m_Name;

		public virtual string name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.m_Destroyed;
			bool bNull = (object)b == null || b.m_Destroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && m_Destroyed;
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		public override string ToString()
		{
			// Unity's ToString gives the name followed by the type in brackets; this stub gives
			// the name alone.
			return name;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return Host.Instantiate(original);
		}

		/// <summary>Rotation is not modelled; the copy is placed at the position.</summary>
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			T copy = Host.Instantiate(original);
			(copy as GameObject ?? ((Component)(Object)copy).gameObject).transform.position = position;
			return copy;
		}

		public static void Destroy(Object obj)
		{
			Host.Destroy(obj);
		}

		/// <summary>Destroys the object once this many scaled seconds have passed.</summary>
		public static void Destroy(Object obj, float t)
		{
			Host.Destroy(obj, t);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			Host.DontDestroyOnLoad(target);
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return FindObjectsOfType<T>().FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return Host.LiveObjects().SelectMany(g => g.m_Components.OfType<T>()).ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal SceneData m_Scene;
		internal bool m_Live;
		internal bool m_PendingDestroy;

		public string tag = "Untagged";

		public Transform transform { get; private set; }

		/// <summary>
		/// A Transform type among the components (RectTransform for UI) becomes the object's
		/// transform.
		/// </summary>
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
			transform = (Transform)AddComponentRaw(transformType);
			Host.Register(this);
			foreach (Type type in components.Where(t => t != transformType))
			{
				AddComponent(type);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (!m_Components.Any(c => require.m_Type.IsInstanceOfType(c)))
				{
					AddComponent(require.m_Type);
				}
			}

			Component component = AddComponentRaw(type);
			if (m_Live && !Host.IsBuilding)
			{
				Host.Wake(component);
			}
			return component;
		}

		internal Component AddComponentRaw(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type, true);
			component.gameObject = this;
			m_Components.Add(component);
			return component;
		}

		public T GetComponent<T>()
		{
			return m_Components.OfType<T>().FirstOrDefault();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentsInChildren<T>().FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>()
		{
			// Unity skips inactive children by default; this stub has no active state, so it
			// returns components from every descendant.
			return transform.SelfAndDescendants().SelectMany(t => t.gameObject.m_Components.OfType<T>()).ToArray();
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// Unity throws for a tag that is not defined; this stub only compares strings and
			// gives null when nothing matches.
			return Host.LiveObjects().FirstOrDefault(g => g.tag == tag);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return gameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return gameObject.GetComponentsInChildren<T>();
		}
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// A plain field here, so changing it calls no OnEnable or OnDisable, unlike Unity's
		/// enabled property.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Host.StartCoroutine(this, routine, null);
		}

		/// <summary>
		/// Starts the named coroutine method of this script, with one argument where it takes one.
		/// </summary>
		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			System.Reflection.MethodInfo method = Host.FindMethod(GetType(), methodName);
			object[] args = method.GetParameters().Length == 0 ? null : new[] { value };
			return Host.StartCoroutine(this, (IEnumerator)method.Invoke(this, args), methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Host.StopCoroutines(c => c.m_Owner == this && c.m_Routine == routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			Host.StopCoroutines(c => c == routine);
		}

		public void StopCoroutine(string methodName)
		{
			Host.StopCoroutines(c => c.m_Owner == this && c.m_MethodName == methodName);
		}
	}

	/// <summary>
	/// Position and scale in a hierarchy (no rotation): a child's world position follows its
	/// parent's position and scale, so mirroring a parent mirrors its children.
	/// </summary>
	public class Transform : Component
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();

		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return m_Parent; }
		}

		public Vector3 lossyScale
		{
			get { return m_Parent == null ? localScale : Vector3.Scale(m_Parent.lossyScale, localScale); }
		}

		public Vector3 position
		{
			get { return m_Parent == null ? localPosition : m_Parent.position + Vector3.Scale(m_Parent.lossyScale, localPosition); }
			set
			{
				if (m_Parent == null)
				{
					localPosition = value;
				}
				else
				{
					Vector3 scale = m_Parent.lossyScale;
					Vector3 offset = value - m_Parent.position;
					localPosition = new Vector3(offset.x / scale.x, offset.y / scale.y, offset.z / scale.z);
				}
			}
		}

		public void SetParent(Transform parent, bool worldPositionStays = true)
		{
			Vector3 worldPosition = position;
			if (m_Parent != null)
			{
				m_Parent.m_Children.Remove(this);
			}
			m_Parent = parent;
			if (parent != null)
			{
				parent.m_Children.Add(this);
				foreach (Transform t in SelfAndDescendants())
				{
					t.gameObject.m_Scene = parent.gameObject.m_Scene;
				}
			}
			if (worldPositionStays)
			{
				position = worldPosition;
			}
		}

		internal IEnumerable<Transform> SelfAndDescendants()
		{
			yield return this;
			foreach (Transform child in m_Children.ToArray())
			{
				foreach (Transform t in child.SelfAndDescendants())
				{
					yield return t;
				}
			}
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition
		{
			// Unity measures this from the anchor reference point; this stub reads and writes
			// localPosition's x and y.
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class RequireComponent : Attribute
	{
		internal readonly Type m_Type;

		public RequireComponent(Type requiredComponent)
		{
			m_Type = requiredComponent;
		}
	}
}

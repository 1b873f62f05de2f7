// Stand-in for the Unity engine's player loop, not Unity's code. Host is what the program that
// plays the game (the example, the tests) drives in Unity's place: it registers scenes (the build
// settings), sets serialized fields before objects wake (the scene deserialiser), and runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	internal class SceneData
	{
		internal readonly string m_Name;
		internal bool m_Loaded = true;

		internal SceneData(string name)
		{
			m_Name = name;
		}
	}

	public static class Host
	{
		/// <summary>Real seconds each frame lasts; scaled time advances by this times Time.timeScale.</summary>
		public static float frameTime = 1f / 60f;

		internal static double s_Time;
		internal static double s_Realtime;
		internal static int s_Frame;

		private static readonly List<GameObject> s_Objects = new List<GameObject>();
		private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		private static readonly List<Object> s_ToDestroy = new List<Object>();
		private static readonly List<KeyValuePair<Object, double>> s_DelayedDestroys = new List<KeyValuePair<Object, double>>();
		private static readonly Dictionary<string, Action> s_SceneBuilders = new Dictionary<string, Action>();
		internal static readonly List<SceneData> s_Scenes = new List<SceneData>();
		private static readonly List<Action> s_SceneOperations = new List<Action>();
		private static readonly SceneData s_DontDestroyOnLoad = new SceneData("DontDestroyOnLoad");
		internal static SceneData s_ActiveScene;

		private static List<GameObject> s_Building;
		private static SceneData s_BuildingScene;
		private static bool s_BuildingLive;

		internal static bool IsBuilding
		{
			get { return s_Building != null; }
		}

		// -------------------------
		// The host's side
		// -------------------------

		/// <summary>Adds a scene to the build: the code that makes its objects, as a scene file would hold them.</summary>
		public static void RegisterScene(string sceneName, Action buildObjects)
		{
			s_SceneBuilders[sceneName] = buildObjects;
		}

		/// <summary>Makes a prefab: objects that belong to no scene and never wake, for Instantiate to copy.</summary>
		public static GameObject BuildPrefab(Func<GameObject> buildObjects)
		{
			GameObject root = null;
			Build(null, false, () => root = buildObjects());
			return root;
		}

		/// <summary>
		/// The deserialiser: sets fields by name (pairs of name and value), as Unity does from a scene
		/// file before the object wakes.
		/// </summary>
		public static T Set<T>(T component, params object[] namesAndValues) where T : Component
		{
			for (int i = 0; i < namesAndValues.Length; i += 2)
			{
				string fieldName = (string)namesAndValues[i];
				FieldInfo field = Fields(component.GetType()).FirstOrDefault(f => f.Name == fieldName);
				if (field == null)
				{
					throw new ArgumentException(component.GetType().Name + " has no field " + fieldName);
				}
				field.SetValue(component, namesAndValues[i + 1]);
			}
			return component;
		}

		public static void RunFrame()
		{
			s_Frame++;
			s_Realtime += frameTime;
			s_Time += frameTime * Time.timeScale;

			foreach (Action operation in s_SceneOperations.ToArray())
			{
				s_SceneOperations.Remove(operation);
				operation();
			}

			foreach (MonoBehaviour behaviour in Behaviours().Where(b => !b.m_Started))
			{
				if (behaviour.enabled && !behaviour.gameObject.m_PendingDestroy)
				{
					behaviour.m_Started = true;
					Call(behaviour, "Start");
				}
			}

			foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.m_Started))
			{
				if (behaviour.enabled && !behaviour.m_Destroyed && !behaviour.gameObject.m_PendingDestroy)
				{
					Call(behaviour, "Update");
				}
			}

			foreach (Coroutine coroutine in s_Coroutines.ToArray())
			{
				if (!coroutine.m_Done && coroutine.m_LastFrame < s_Frame && IsReady(coroutine))
				{
					Step(coroutine);
				}
			}

			foreach (KeyValuePair<Object, double> delayed in s_DelayedDestroys.Where(d => d.Value <= s_Time).ToArray())
			{
				s_DelayedDestroys.Remove(delayed);
				Destroy(delayed.Key);
			}

			foreach (Object obj in s_ToDestroy.ToArray())
			{
				s_ToDestroy.Remove(obj);
				DestroyNow(obj);
			}
		}

		public static void RunFrames(int numFrames)
		{
			for (int i = 0; i < numFrames; i++)
			{
				RunFrame();
			}
		}

		/// <summary>Runs frames for this many real seconds.</summary>
		public static void RunSeconds(float seconds)
		{
			double end = s_Realtime + seconds - frameTime / 2;
			while (s_Realtime < end)
			{
				RunFrame();
			}
		}

		/// <summary>Runs frames until the condition holds, at most for the given real seconds; tells whether it held.</summary>
		public static bool RunUntil(Func<bool> condition, float maxSeconds = 60f)
		{
			double end = s_Realtime + maxSeconds;
			while (!condition())
			{
				if (s_Realtime >= end)
				{
					return false;
				}
				RunFrame();
			}
			return true;
		}

		/// <summary>Destroys every object and scene and starts the clock again, as a new start of the player.</summary>
		public static void Reset()
		{
			foreach (GameObject go in s_Objects.ToArray())
			{
				if (go.transform.parent == null)
				{
					DestroyNow(go);
				}
			}
			s_Coroutines.Clear();
			s_ToDestroy.Clear();
			s_DelayedDestroys.Clear();
			s_Scenes.Clear();
			s_SceneOperations.Clear();
			s_ActiveScene = null;
			s_Time = s_Realtime = 0;
			s_Frame = 0;
			Time.timeScale = 1f;
			Time.fixedDeltaTime = 0.02f;
			Social.Active = null;
		}

		// -------------------------
		// Objects
		// -------------------------

		internal static IEnumerable<GameObject> LiveObjects()
		{
			return s_Objects.Where(g => !g.m_Destroyed);
		}

		internal static void Register(GameObject go)
		{
			go.m_Scene = s_Building != null ? s_BuildingScene : s_ActiveScene;
			s_Building?.Add(go);
			if (s_Building == null || s_BuildingLive)
			{
				go.m_Live = true;
				s_Objects.Add(go);
			}
		}

		private static List<GameObject> Build(SceneData scene, bool live, Action buildObjects)
		{
			List<GameObject> outer = s_Building;
			SceneData outerScene = s_BuildingScene;
			bool outerLive = s_BuildingLive;
			List<GameObject> built = new List<GameObject>();
			s_Building = built;
			s_BuildingScene = scene;
			s_BuildingLive = live;
			try
			{
				buildObjects();
			}
			finally
			{
				s_Building = outer;
				s_BuildingScene = outerScene;
				s_BuildingLive = outerLive;
			}

			// Objects made while another build runs wake with that build.
			if (live && outer != null)
			{
				outer.AddRange(built);
			}
			else if (live)
			{
				foreach (Component component in built.SelectMany(g => g.m_Components).ToArray())
				{
					Wake(component);
				}
			}
			return built;
		}

		internal static void Wake(Component component)
		{
			if (component is MonoBehaviour behaviour && !behaviour.m_Awoken && !behaviour.m_Destroyed)
			{
				behaviour.m_Awoken = true;
				Call(behaviour, "Awake");
			}
		}

		private static IEnumerable<MonoBehaviour> Behaviours()
		{
			return LiveObjects().ToArray().SelectMany(g => g.m_Components.OfType<MonoBehaviour>().ToArray()).Where(b => b.m_Awoken);
		}

		private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo FindMethod(Type type, string methodName)
		{
			if (!s_Methods.TryGetValue((type, methodName), out MethodInfo method))
			{
				for (Type t = type; t != null && method == null; t = t.BaseType)
				{
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == methodName);
				}
				s_Methods[(type, methodName)] = method;
			}
			return method;
		}

		private static void Call(MonoBehaviour behaviour, string message)
		{
			MethodInfo method = FindMethod(behaviour.GetType(), message);
			if (method != null && method.GetParameters().Length == 0)
			{
				try
				{
					method.Invoke(behaviour, null);
				}
				catch (TargetInvocationException e)
				{
					// Rethrows the behaviour's own exception, which leaves RunFrame and ends the
					// frame, unlike Unity, which logs it and goes on with the other behaviours.
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
		}

		internal static void Destroy(Object obj)
		{
			if (obj is GameObject go)
			{
				go.m_PendingDestroy = true;
			}
			if (!s_ToDestroy.Contains(obj))
			{
				s_ToDestroy.Add(obj);
			}
		}

		internal static void Destroy(Object obj, float delay)
		{
			s_DelayedDestroys.Add(new KeyValuePair<Object, double>(obj, s_Time + delay));
		}

		private static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed)
			{
				return;
			}
			if (obj is Component component)
			{
				if (component is MonoBehaviour behaviour && behaviour.m_Awoken)
				{
					// No OnDisable is sent before OnDestroy, here or for whole objects below,
					// unlike Unity, which disables a behaviour before destroying it.
					Call(behaviour, "OnDestroy");
				}
				component.m_Destroyed = true;
				component.gameObject.m_Components.Remove(component);
				StopCoroutines(c => c.m_Owner == component);
				return;
			}

			GameObject go = (GameObject)obj;
			go.transform.SetParent(null, false);
			foreach (Transform t in go.transform.SelfAndDescendants().ToArray())
			{
				foreach (MonoBehaviour behaviour in t.gameObject.m_Components.OfType<MonoBehaviour>().Where(b => b.m_Awoken).ToArray())
				{
					Call(behaviour, "OnDestroy");
				}
			}
			foreach (Transform t in go.transform.SelfAndDescendants().ToArray())
			{
				t.gameObject.m_Destroyed = true;
				t.gameObject.m_Components.ForEach(c => c.m_Destroyed = true);
				s_Objects.Remove(t.gameObject);
				StopCoroutines(c => ReferenceEquals(c.m_Owner.gameObject, t.gameObject));
			}
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			// Any object is moved with its descendants even when it has a parent, unlike Unity,
			// which accepts only root objects and warns otherwise.
			GameObject go = target as GameObject ?? ((Component)target).gameObject;
			foreach (Transform t in go.transform.SelfAndDescendants())
			{
				t.gameObject.m_Scene = s_DontDestroyOnLoad;
			}
		}

		/// <summary>
		/// Copies the object (or the object holding the component) with its children and
		/// components: serialized fields are copied and references inside the copy point at the
		/// copy's own parts. The copy then wakes.
		/// </summary>
		internal static T Instantiate<T>(T original) where T : Object
		{
			GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
			Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
			Build(s_Building != null ? s_BuildingScene : s_ActiveScene, true, () =>
			{
				GameObject copy = CopyTree(source, null, copies);
				copy.name = source.name + "(Clone)";
				foreach (KeyValuePair<Object, Object> pair in copies.Where(p => p.Key is Component).ToArray())
				{
					CopyFields(pair.Key, pair.Value, copies);
				}
			});
			return (T)copies[original];
		}

		private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> copies)
		{
			GameObject copy = new GameObject(source.name, source.transform.GetType()) { tag = source.tag };
			copies[source] = copy;
			copies[source.transform] = copy.transform;
			copy.transform.SetParent(parent, false);
			foreach (Component component in source.m_Components.Skip(1))
			{
				copies[component] = copy.AddComponentRaw(component.GetType());
			}
			foreach (Transform child in source.transform.m_Children)
			{
				CopyTree(child.gameObject, copy.transform, copies);
			}
			return copy;
		}

		private static void CopyFields(Object source, Object copy, Dictionary<Object, Object> copies)
		{
			foreach (FieldInfo field in Fields(source.GetType()).Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))))
			{
				object value = field.GetValue(source);
				if (value is Object reference && copies.TryGetValue(reference, out Object inCopy))
				{
					value = inCopy;
				}
				else if (value is Object[] references)
				{
					Array array = Array.CreateInstance(references.GetType().GetElementType(), references.Length);
					for (int i = 0; i < references.Length; i++)
					{
						array.SetValue(references[i] != null && copies.TryGetValue(references[i], out Object element) ? element : references[i], i);
					}
					value = array;
				}
				else if (value is Events.UnityEvent)
				{
					// Listeners added at run time are not serialized.
					value = Activator.CreateInstance(value.GetType());
				}
				// Values that are not Unity objects are assigned as they are, so a list or plain
				// class field is shared with the original, unlike Unity, which gives the copy its
				// own serialized copy.
				field.SetValue(copy, value);
			}
		}

		private static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (Type t = type; t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					yield return field;
				}
			}
		}

		// -------------------------
		// Coroutines
		// -------------------------

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine coroutine = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
			s_Coroutines.Add(coroutine);
			Step(coroutine);
			return coroutine;
		}

		internal static void StopCoroutines(Func<Coroutine, bool> match)
		{
			foreach (Coroutine coroutine in s_Coroutines.Where(match).ToArray())
			{
				coroutine.m_Done = true;
				s_Coroutines.Remove(coroutine);
			}
		}

		private static void Step(Coroutine coroutine)
		{
			coroutine.m_LastFrame = s_Frame;
			bool running = coroutine.m_Routine.MoveNext();
			if (coroutine.m_Done)
			{
				return;
			}
			if (!running)
			{
				StopCoroutines(c => c == coroutine);
				return;
			}

			coroutine.m_Waiting = coroutine.m_Routine.Current;
			if (coroutine.m_Waiting is WaitForSeconds wait)
			{
				coroutine.m_WakeTime = s_Time + wait.m_Seconds;
			}
			else if (coroutine.m_Waiting is WaitForSecondsRealtime waitRealtime)
			{
				coroutine.m_WakeTime = s_Realtime + waitRealtime.m_Seconds;
			}
		}

		private static bool IsReady(Coroutine coroutine)
		{
			switch (coroutine.m_Waiting)
			{
				case WaitForSeconds _:
					return s_Time >= coroutine.m_WakeTime - 1e-6;
				case WaitForSecondsRealtime _:
					return s_Realtime >= coroutine.m_WakeTime - 1e-6;
				case Coroutine other:
					return other.m_Done;
				case AsyncOperation operation:
					return operation.isDone;
				// Anything else, WaitForEndOfFrame and null included, resumes in the next frame
				// after the Updates, unlike Unity, where WaitForEndOfFrame resumes at the end of
				// the same frame.
				default:
					return true;
			}
		}

		// -------------------------
		// Scenes
		// -------------------------

		/// <summary>Queues a load or unload; it runs at the start of the next frame.</summary>
		internal static AsyncOperation QueueSceneOperation(string sceneName, LoadSceneMode mode, bool unload)
		{
			AsyncOperation operation = new AsyncOperation();
			s_SceneOperations.Add(() =>
			{
				if (unload)
				{
					SceneData scene = s_Scenes.FirstOrDefault(s => s.m_Name == sceneName);
					if (scene != null)
					{
						UnloadNow(scene);
					}
				}
				else
				{
					LoadNow(sceneName, mode);
				}
				operation.isDone = true;
			});
			return operation;
		}

		private static void LoadNow(string sceneName, LoadSceneMode mode)
		{
			if (!s_SceneBuilders.TryGetValue(sceneName, out Action buildObjects))
			{
				// An unknown scene throws here, when the queued load runs, unlike Unity, which
				// logs an error.
				throw new ArgumentException("Scene '" + sceneName + "' is not in the build");
			}
			if (mode == LoadSceneMode.Single)
			{
				s_Scenes.ToList().ForEach(UnloadNow);
			}

			SceneData scene = new SceneData(sceneName);
			s_Scenes.Add(scene);
			if (s_ActiveScene == null || mode == LoadSceneMode.Single)
			{
				s_ActiveScene = scene;
			}
			Build(scene, true, buildObjects);
		}

		private static void UnloadNow(SceneData scene)
		{
			foreach (GameObject go in s_Objects.Where(g => g.m_Scene == scene && g.transform.parent == null).ToArray())
			{
				DestroyNow(go);
			}
			scene.m_Loaded = false;
			s_Scenes.Remove(scene);
			if (s_ActiveScene == scene)
			{
				s_ActiveScene = s_Scenes.FirstOrDefault();
			}
		}

		internal static GameObject[] RootObjects(SceneData scene)
		{
			return LiveObjects().Where(g => g.m_Scene == scene && g.transform.parent == null).ToArray();
		}
	}
}

// Stand-in for the Unity engine (UnityEngine), not Unity's code: maths, time, logging, random
// numbers, yield instructions and the small components the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero
		{
			get { return new Vector2(0, 0); }
		}

		public static Vector2 operator +(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x + b.x, a.y + b.y);
		}

		public static Vector2 operator -(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x - b.x, a.y - b.y);
		}

		/// <summary>
		/// Compares exactly, unlike Unity, whose == also counts vectors that differ by a tiny
		/// amount as equal.
		/// </summary>
		public static bool operator ==(Vector2 a, Vector2 b)
		{
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator !=(Vector2 a, Vector2 b)
		{
			return !(a == b);
		}

		public static implicit operator Vector3(Vector2 v)
		{
			return new Vector3(v.x, v.y, 0);
		}

		public static implicit operator Vector2(Vector3 v)
		{
			return new Vector2(v.x, v.y);
		}

		public override bool Equals(object other)
		{
			return other is Vector2 v && this == v;
		}

		public override int GetHashCode()
		{
			return (x, y).GetHashCode();
		}

		public override string ToString()
		{
			return "(" + x.ToString("F2") + ", " + y.ToString("F2") + ")";
		}
	}

	/// <summary>Rotations are not modelled; only the identity is named.</summary>
	public struct Quaternion
	{
		public static Quaternion identity
		{
			get { return new Quaternion(); }
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z = 0)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero
		{
			get { return new Vector3(0, 0, 0); }
		}

		public static Vector3 one
		{
			get { return new Vector3(1, 1, 1); }
		}

		public static Vector3 Scale(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		/// <summary>
		/// Exact comparison, unlike Unity's approximate == for vectors.
		/// </summary>
		public static bool operator ==(Vector3 a, Vector3 b)
		{
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		public static bool operator !=(Vector3 a, Vector3 b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Vector3 v && this == v;
		}

		public override int GetHashCode()
		{
			return (x, y, z).GetHashCode();
		}

		public override string ToString()
		{
			return "(" + x.ToString("F2") + ", " + y.ToString("F2") + ", " + z.ToString("F2") + ")";
		}
	}

	public static class Mathf
	{
		public static float Lerp(float a, float b, float t)
		{
			t = Math.Clamp(t, 0f, 1f);
			return a + (b - a) * t;
		}

		public static float Abs(float f)
		{
			return Math.Abs(f);
		}

		public static int Abs(int value)
		{
			return Math.Abs(value);
		}
	}

	public static class Time
	{
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;

		/// <summary>Scaled seconds since the start: each frame adds Host.frameTime times timeScale.</summary>
		public static float time
		{
			get { return (float)Host.s_Time; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)Host.s_Realtime; }
		}
	}

	/// <summary>
	/// Three of Unity's five log types: Assert and Exception are missing, so Warning and Log have
	/// other numeric values than in Unity.
	/// </summary>
	public enum LogType
	{
		Error,
		Warning,
		Log
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Write(LogType.Log, message);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message);
		}

		private static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine((type == LogType.Log ? "  " : "  [" + type + "] ") + text);
			Application.SendLogMessage(text, type);
		}
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		/// <summary>Where the game keeps its files; a setting of the host.</summary>
		public static string persistentDataPath = System.IO.Path.Combine(AppContext.BaseDirectory, "PersistentData");

		internal static void SendLogMessage(string text, LogType type)
		{
			// The stack trace passed on is always empty, unlike Unity, which passes the call
			// stack.
			logMessageReceived?.Invoke(text, "", type);
		}
	}

	public static class Random
	{
		private static System.Random s_Random = new System.Random();

		public static void InitState(int seed)
		{
			s_Random = new System.Random(seed);
		}

		/// <summary>
		/// NextDouble stays below 1, so maxInclusive is never returned, unlike Unity, where both
		/// ends are included.
		/// </summary>
		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (float)s_Random.NextDouble() * (maxInclusive - minInclusive);
		}

		public static int Range(int minInclusive, int maxExclusive)
		{
			return maxExclusive <= minInclusive ? minInclusive : s_Random.Next(minInclusive, maxExclusive);
		}
	}

	public struct LayerMask
	{
		public int value;
	}

	public struct Keyframe
	{
		public float time;
		public float value;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
		}
	}

	/// <summary>Keys joined by straight lines; outside the keys it holds the end values.</summary>
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys.OrderBy(k => k.time).ToArray();
		}

		public float Evaluate(float time)
		{
			if (keys.Length == 0)
			{
				return 0;
			}
			if (time <= keys[0].time)
			{
				return keys[0].value;
			}
			for (int i = 1; i < keys.Length; i++)
			{
				if (time <= keys[i].time)
				{
					Keyframe a = keys[i - 1];
					Keyframe b = keys[i];
					// Unity's curves bend along each key's tangents; here the value is a straight
					// lerp, so keys (0,0) and (2,10) at time 1 give 5.
					return Mathf.Lerp(a.value, b.value, (time - a.time) / (b.time - a.time));
				}
			}
			return keys[keys.Length - 1].value;
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForSecondsRealtime : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSecondsRealtime(float time)
		{
			m_Seconds = time;
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal object m_Waiting;
		internal double m_WakeTime;
		internal int m_LastFrame;
		internal bool m_Done;
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
	}

	public class Material : Object
	{
		public Material(string name)
		{
			this.name = name;
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material;
	}

	public class Rigidbody2D : Component
	{
		/// <summary>The body's place in the world; moving it moves its object.</summary>
		public Vector2 position
		{
			get { return transform.position; }
			// The transform moves at once, unlike Unity, where a set position takes effect with
			// the next physics step.
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}
	}

	public class Animator : Behaviour
	{
		/// <summary>The state last played.</summary>
		public string m_StatePlaying { get; private set; }

		public void Play(string stateName)
		{
			// Only the name is stored; no state machine runs and no clip plays, unlike Unity's
			// Animator.
			m_StatePlaying = stateName;
		}
	}

	public class ParticleSystem : Component
	{
		private float m_Duration = 5f;
		private float m_RateOverTime = 10f;

		public bool isPlaying { get; private set; }

		public MainModule main
		{
			get { return new MainModule(this); }
		}

		public EmissionModule emission
		{
			get { return new EmissionModule(this); }
		}

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}

		/// <summary>No particles are simulated, so there are none to clear.</summary>
		public void Clear()
		{
		}

		public struct MainModule
		{
			private readonly ParticleSystem m_System;

			internal MainModule(ParticleSystem system)
			{
				m_System = system;
			}

			public float duration
			{
				get { return m_System.m_Duration; }
				set { m_System.m_Duration = value; }
			}
		}

		public struct EmissionModule
		{
			private readonly ParticleSystem m_System;

			internal EmissionModule(ParticleSystem system)
			{
				m_System = system;
			}

			public float rateOverTime
			{
				get { return m_System.m_RateOverTime; }
				set { m_System.m_RateOverTime = value; }
			}
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public struct Scene
	{
		internal SceneData m_Data;

		public string name
		{
			get { return m_Data?.m_Name; }
		}

		public bool IsValid()
		{
			return m_Data != null && m_Data.m_Loaded;
		}

		public GameObject[] GetRootGameObjects()
		{
			return Host.RootObjects(m_Data);
		}
	}

	/// <summary>Loads run at the start of the next frame: a single load replaces every loaded scene but what is kept across loads.</summary>
	public static class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
			Host.QueueSceneOperation(sceneName, LoadSceneMode.Single, false);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			return Host.QueueSceneOperation(sceneName, mode, false);
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			return Host.QueueSceneOperation(sceneName, LoadSceneMode.Single, true);
		}

		public static Scene GetSceneByName(string name)
		{
			return new Scene { m_Data = Host.s_Scenes.FirstOrDefault(s => s.m_Name == name) };
		}

		public static Scene GetActiveScene()
		{
			return new Scene { m_Data = Host.s_ActiveScene };
		}
	}
}

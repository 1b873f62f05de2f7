// Stand-in for FMOD Studio's event instances (FMOD.Studio), not FMOD's code: no sound is made. An
// instance knows its event path, whether it plays and its parameters; every one started is kept in
// a list so that what the game played can be read.
using System.Collections.Generic;

namespace FMOD.Studio
{
	public class EventInstance
	{
		public static readonly List<EventInstance> s_Started = new List<EventInstance>();

		public readonly string path;
		public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

		public bool isPlaying { get; private set; }

		public EventInstance(string path)
		{
			this.path = path;
		}

		public void start()
		{
			isPlaying = true;
			s_Started.Add(this);
		}

		public void stop()
		{
			isPlaying = false;
		}

		public void setParameterValue(string name, float value)
		{
			parameters[name] = value;
		}
	}
}

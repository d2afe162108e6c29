// Stand-in for Unity's AudioMixer and AudioMixerGroup: a mixer keeps its exposed parameters by name and
// hands out its groups; nothing is mixed. The host makes a mixer with the names of its groups.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();
		readonly AudioMixerGroup[] _groups;

		public AudioMixer(string name, params string[] groupNames)
		{
			this.name = name;
			_groups = groupNames.Select(n => new AudioMixerGroup(this, n)).ToArray();
		}

		public bool SetFloat(string name, float value)
		{
			_parameters[name] = value;
			return true;
		}

		/// <summary>False for a parameter that was never set.</summary>
		public bool GetFloat(string name, out float value) { return _parameters.TryGetValue(name, out value); }

		/// <summary>The groups whose name holds the given text.</summary>
		public AudioMixerGroup[] FindMatchingGroups(string subPath) { return _groups.Where(g => g.name.Contains(subPath)).ToArray(); }
	}

	public class AudioMixerGroup : Object
	{
		internal AudioMixerGroup(AudioMixer mixer, string name)
		{
			audioMixer = mixer;
			this.name = name;
		}

		public AudioMixer audioMixer { get; }
	}
}

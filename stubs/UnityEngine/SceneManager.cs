// Stands in for the Unity engine: UnityEngine.SceneManagement. Scenes are builders that the start registers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
		public bool IsValid() { return buildIndex >= 0 && name != null; }
	}

	public static class SceneManager
	{
		static readonly List<KeyValuePair<string, Action>> s_scenes = new List<KeyValuePair<string, Action>>();
		static Scene s_active = new Scene { name = null, buildIndex = -1 };
		static int s_pending = -1;

		/// <summary>Stand-in API for the start: adds a scene whose builder creates its objects; the build index is the registration order.</summary>
		public static void RegisterScene(string name, Action builder)
		{
			int index = s_scenes.FindIndex(s => s.Key == name);
			if (index >= 0) s_scenes[index] = new KeyValuePair<string, Action>(name, builder);
			else s_scenes.Add(new KeyValuePair<string, Action>(name, builder));
		}

		public static Scene GetActiveScene() { return s_active; }

		/// <summary>As in Unity, the load happens at the start of the next frame.</summary>
		public static void LoadScene(string sceneName)
		{
			int index = s_scenes.FindIndex(s => s.Key == sceneName);
			if (index < 0)
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			s_pending = index;
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= s_scenes.Count)
			{
				Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings");
				return;
			}
			s_pending = sceneBuildIndex;
		}

		/// <summary>Destroys the objects not kept with DontDestroyOnLoad, then runs the scene's builder; Awake/OnEnable run once it has built everything.</summary>
		internal static void load_pending()
		{
			if (s_pending < 0) return;
			int index = s_pending;
			s_pending = -1;
			foreach (GameObject go in GameObject.s_scene_objects.ToArray())
			{
				if (!go.m_engine_destroyed && ReferenceEquals(go.transform.parent, null) && !go.m_dont_destroy_on_load) go.destroy_now();
			}
			s_active = new Scene { name = s_scenes[index].Key, buildIndex = index };
			EngineLoop.begin_batch();
			try
			{
				s_scenes[index].Value();
			}
			finally
			{
				EngineLoop.end_batch();
			}
		}
	}
}

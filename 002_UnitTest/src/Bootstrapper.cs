/*
 * In the editor, play that starts in an ordinary scene is sent to build index 0 after that scene's
 * objects are cleared. The Loading scene and sandbox scenes are left alone.
 */
using System;
using UnityEngine.SceneManagement;
using UnityEngine;

public class Bootstrapper : MonoBehaviour {
	private const string SCENE_NAME_SANDBOX = "Sandbox";
	private const string SCENE_NAME_LOADING = "Loading";

	public static bool IsSandbox { get; private set; }

	private void Awake()
	{
		if(!Application.isEditor || LoadingSceneLogic.LoadingSceneShown)
		{
			GameHelper.destroy_component(this);
			return;
		}

		String scene_name = SceneManager.GetActiveScene().name;

		// Active scene was loaded from the Loading scene.
		if(scene_name == SCENE_NAME_LOADING)
		{
			GameHelper.destroy_component(this);
			return;
		}

		// Active scene is a sandbox!
		if(scene_name.Contains(SCENE_NAME_SANDBOX))
		{
			// Any scene whose name contains the sandbox text counts, matched case-sensitively, and
			// this class never clears the flag.
			IsSandbox = true;
			GameHelper.destroy_component(this);
			return;
		}

		// Destroy everything!
		GameObject[] gameObjects = FindObjectsOfType(typeof(GameObject)) as GameObject[];
		for(int i = 0; i < gameObjects.Length; ++i)
		{
			if(gameObjects[i] == this.gameObject)
			{
				continue;
			}

			// The bootstrapper's own object is skipped so this Awake can still issue the scene
			// load below.
			DestroyImmediate(gameObjects[i]);
		}

		// Load up the Loading scene
		SceneManager.LoadScene(0);
	}
}

/*
 * Asks the server to purge the player's data. Once the reply validates, it spawns a persistent
 * object that switches off the scene, deletes local saves and PlayerPrefs, then quits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DebugDataWipe : MonoBehaviour {

	private void Awake() {
		DontDestroyOnLoad(gameObject);
		StartCoroutine(data_wipe_coroutine());
	}

	public static void activate() {

		// call the server
		RESTfulServerCallManager.send(RESTfulActionType.DebugPlayerDataPurgeData, null, on_debug_purge_data_result);
	}
	
	private static void on_debug_purge_data_result(GCServerRelay relay) {

		RESTfulServerCallBase call = relay as RESTfulServerCallBase;
		
		// validate the return response
		if(!RESTfulServerCallManager.validate_response(call)) {
			return;
		}

		// Adding the component runs its Awake, which starts the wipe.
		new GameObject().AddComponent<DebugDataWipe>();
	}

	private IEnumerator data_wipe_coroutine() {
		
		// turn off all game objects
		GameObject[] all_objects = FindObjectsOfType(typeof(GameObject)) as GameObject[];
		
		// FindObjectsOfType returns only active objects, so every active object except this one is
		// switched off.
		foreach (GameObject obj in all_objects) {
			if(obj != gameObject) {
				obj.SetActive(false);
			}
		}

		// wait...
		yield return new WaitForEndOfFrame();

		// delete all save games
		SaveSystem.delete_all("VelrerioSave");
		PlayerPrefs.DeleteAll();

		// wait...
		yield return new WaitForEndOfFrame();

		// quit the game
		Application.Quit();
	}
}

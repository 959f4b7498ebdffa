/*
 * Asks the game to start the master server when Start runs.
 */
using UnityEngine;

public class csServerConfiguration : MonoBehaviour {
	void Start() {
		csGame.theGame.StartMasterServer();
	}
}

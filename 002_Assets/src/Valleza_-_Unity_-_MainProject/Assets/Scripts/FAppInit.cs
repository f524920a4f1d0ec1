using UnityEngine;

public class FAppInit : MonoBehaviour {

	// Use this for initialization
    void Awake() {
        // Init returns at once when the instance already exists, so repeated Awake calls do
        // nothing.
        FApp.Init();
    }   
}

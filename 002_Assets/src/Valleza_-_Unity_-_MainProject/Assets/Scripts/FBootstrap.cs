/*
 * Initializes FApp, waits until the HUD exists and reports initialized, then opens the main menu
 * and tells the server the HUD is ready before removing itself.
 */
using UnityEngine;
using System;
using System.Collections;

public class FBootstrap : MonoBehaviour
{
    // Use this for initialization
    void Awake() {
        FApp.Init();
    }
    
    //---------------------------------------------------------
    // Startup
    void Start() {
        
        if (FApp.NeedsBootstrap) {
            // Cleared before starting so any later instance only destroys its component.
            FApp.NeedsBootstrap = false;
            StartCoroutine(Bootstrap());
        }else {
            UnityEngine.Object.DestroyObject(this);
        }

    }

    IEnumerator Bootstrap() {

        while(FApp.HUD == null || !FApp.HUD.Initialized) {
            yield return null;        
        }

        FApp.HUD.PushPage(FApp.HUD.PageMainMenu);

        Valleza.Server.FServer.HUDAvailable();

        this.gameObject.SetActive(false);
        UnityEngine.Object.DestroyObject(this);
    }   
}

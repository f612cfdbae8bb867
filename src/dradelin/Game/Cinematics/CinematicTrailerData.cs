/*
 * Holds four cinematic cameras and switches the players' own views off and on around them.
 * OnEnable turns off each assigned camera component and its GameObject, so they all start
 * inactive. DisablePlayerCamera and EnablePlayerCamera toggle the main and HUD cameras of both
 * player controllers and hide or show the object named HUD Shared, which EnablePlayerCamera can
 * restore only if an earlier DisablePlayerCamera found it.
 */
using UnityEngine;

namespace dradelin.Game.Cinematics
{
    [AddComponentMenu("evlaVex/Cinematics/CinematicTrailerData")]
    public class CinematicTrailerData : MonoBehaviour
    {
        //==========
        //   VARS 
        //==========
        [Header("Trailer Camera")]
        public Camera trailerCamera;
        public GameObject trailerCameraGO;
        
        [Header("Hall Camera")]
        public Camera hallCamera;
        public GameObject hallCameraGO;
        
        [Header("Corridor Camera")]
        public Camera corridorCamera;
        public GameObject corridorCameraGO;
        
        [Header("Boss Office Camera")]
        public Camera bossOfficeCamera;
        public GameObject bossOfficeCameraGO;

        // The shared HUD hidden by DisablePlayerCamera; once inactive, Find no longer sees it.
        GameObject sharedHUD;
        
        //==========
        //   METHODS 
        //==========

        void OnEnable()
        {
            //Set Camera gameObject OFF
            if (trailerCamera)
                trailerCamera.enabled = false;

            // Component and GameObject are switched off separately, and each reference is checked
            // on its own, so any unassigned slot is skipped.
            if (trailerCameraGO)
                trailerCameraGO.SetActive(false);
            
            if (hallCamera)
                hallCamera.enabled = false;

            if (hallCameraGO)
                hallCameraGO.SetActive(false);
            
            if (corridorCamera)
                corridorCamera.enabled = false;

            if (corridorCameraGO)
                corridorCameraGO.SetActive(false);
            
            if (bossOfficeCamera)
                bossOfficeCamera.enabled = false;

            if (bossOfficeCameraGO)
                bossOfficeCameraGO.SetActive(false);
        }

        //CINEMATIC CONTROLL
        public void DisablePlayerCamera()
        {
            // A missing player controller is skipped, but a present one must have MainCamera and
            // HudCamera set, as both are used without a check.
            if (PlayerData.stealth)
            {
                PlayerData.stealth.MainCamera.enabled = false;
                PlayerData.stealth.HudCamera.enabled = false;
            }

            if (PlayerData.hacker)
            {
                PlayerData.hacker.MainCamera.enabled = false;
                PlayerData.hacker.HudCamera.enabled = false;
            }
            // Find returns only active objects, so a second call while the HUD is already hidden
            // sets sharedHUD to null and a later EnablePlayerCamera cannot show it again.
            sharedHUD = GameObject.Find("HUD Shared");
            if (sharedHUD)
            {
                sharedHUD.SetActive(false);
            }
        }
        
        public void EnablePlayerCamera()
        {
            if (PlayerData.stealth)
            {
                PlayerData.stealth.MainCamera.enabled = true;
                PlayerData.stealth.HudCamera.enabled = true;
            }

            if (PlayerData.hacker)
            {
                PlayerData.hacker.MainCamera.enabled = true;
                PlayerData.hacker.HudCamera.enabled = true;
            }
            if (sharedHUD)
            {
                sharedHUD.SetActive(true);
            }
        }
    }
}

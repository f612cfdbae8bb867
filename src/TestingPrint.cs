/*
 * Debug key handler that force-hacks PCs in the scene.
 */
using UnityEngine;
using System.Collections.Generic;
using dradelin.Core;
using dradelin.Game.Progression;

public class TestingPrint : MonoBehaviour
{
    public GameObject progressPrefab;
    private ProgressionSettings m_progressSettings;
    private int m_level;
    private List<IUnlockable> unlockable = new List<IUnlockable>();
    private List<IUnlockable> specialSkills = new List<IUnlockable>();

    public void Start()
    {

    }

    public void OnEnable()
    {
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.C))
        {
            // Runs only on the frame C is pressed, scanning every active NetNode in the loaded
            // scenes.
            var pcs = (dradelin.Engine.Objects.NetNode[])GameObject.FindObjectsOfType(typeof(dradelin.Engine.Objects.NetNode));

            foreach (var pc in pcs)
            {
                if (pc.deviceType == dradelin.Engine.Objects.NetDeviceType.PC)
                {
                    // These two named computers are left alone; every other PC-type node is
                    // handled.
                    if (pc.gameObject.name == "Computer 01" || pc.gameObject.name == "Computer 02")
                        continue;

                    var hackable = pc.GetComponent<dradelin.Engine.Objects.Hackable>();
                    if (hackable)
                    {
                        // The hack is attributed to the stealth player's GameObject. Nodes without
                        // a Hackable component are skipped.
                        hackable.ForceHack(dradelin.Game.PlayerData.stealth.gameObject);
                    }
                }
            }
        }
    }
}

/*
 * Drives a glitch effect on an Animator from game events. Escorting the hacker sets the Animator's
 * Idle bool to true, and the hacker reaching jail or escaping sets it back to false. Other code
 * can call Glitch to fire the Flash trigger. Handlers are added in Awake and removed in OnDestroy,
 * so the static events keep no reference to a destroyed component.
 */
using UnityEngine;
using dradelin.Game;
using dradelin.Engine.Actors.PC;

public class HackGlitch : MonoBehaviour
{
    public Animator glitchAnim;

    void Awake()
    {
        GameEvents.PlayerEscorted += StartGlitch;
        GameEvents.PlayerInJail += StopGlitch;
        GameEvents.PlayerEscaped += StopGlitch;
        if (!glitchAnim)
            glitchAnim = GetComponent<Animator>();
    }

    void OnDestroy()
    {
        GameEvents.PlayerEscaped -= StopGlitch;
        GameEvents.PlayerEscorted -= StartGlitch;
        GameEvents.PlayerInJail -= StopGlitch;
    }

    void StartGlitch(PCController player, dradelin.Engine.Actors.ActorController actor)
    {
        // Events fire for every player, so the stealth player's escort or jail does not touch this
        // Animator.
        if (player == PlayerData.hacker && glitchAnim)
            glitchAnim.SetBool("Idle", true);
    }

    void StopGlitch(PCController player)
    {
        if (player == PlayerData.hacker && glitchAnim)
            glitchAnim.SetBool("Idle", false);
    }

    public void Glitch()
    {
        if (glitchAnim)
            glitchAnim.SetTrigger("Flash");
    }
}

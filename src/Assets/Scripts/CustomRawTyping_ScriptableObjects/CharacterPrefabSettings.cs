/*
 * Holds inspector-assigned prefab references for every zombie and human unit type, reached through
 * the static Instance. Unlike UnitCaracManager it is not kept across scene loads, so Instance
 * lives and dies with its scene.
 */
using UnityEngine;

public class CharacterPrefabSettings : MonoBehaviour
{
    #region Singleton
    [HideInInspector]
    public static CharacterPrefabSettings Instance;


    /// <summary>
    /// The last copy to wake becomes Instance, so other scripts should read it from Start onward
    /// rather than in their own Awake.
    /// </summary>
    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }
    #endregion

    [Header("Zombies")]
    public GameObject _Z_Walker_Infected_Prefab;
    public GameObject _Z_Walker_Clown;
    public GameObject _Z_Walker_BiohazardSuit;
    public GameObject _Z_Walker_Hobo;
    public GameObject _Z_Walker_RiotCop;
    public GameObject _Z_Runner_BusinessMan;
    public GameObject _Z_Runner_FireFighter;
    public GameObject _Z_Runner_Footballer;
    public GameObject _Z_Runner_Prisoner;
    public GameObject _Z_Runner_Punk;

    [Header("Humans")]
    public GameObject _H_Melee_Baseball_Prefab;
    public GameObject _H_Melee_Telecaster_Prefab;
    public GameObject _H_Melee_Crowbar_Prefab;
    public GameObject _H_Melee_Machete_Prefab;
    public GameObject _H_Melee_Katana_Prefab;
    public GameObject _H_Ranged_Revolver_Prefab;
    public GameObject _H_Ranged_Shotgun_Prefab;
    public GameObject _H_Ranged_AssaultRifle_Prefab;
    public GameObject _H_Ranged_Sniper_Prefab;
    public GameObject _H_Ranged_RPG_Prefab;
}

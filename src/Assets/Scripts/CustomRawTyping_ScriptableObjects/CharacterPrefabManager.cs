/*
 * Resolves a UnitType to the character prefab GameObject stored on
 * CharacterPrefabSettings.Instance, with one switch case per type. The component registers itself
 * as the static Instance in Awake and clears it in OnDestroy, so lookups go through
 * CharacterPrefabManager.Instance and only work while this object exists. If more than one copy
 * awakens, the last Awake to run holds the static field.
 */
using UnityEngine;

public class CharacterPrefabManager : MonoBehaviour
{
    #region Singleton
    [HideInInspector]
    public static CharacterPrefabManager Instance;


    /// <summary>
    /// Awake runs before any Start, so lookups made from Start or later find Instance set; lookups
    /// made from another object's Awake depend on script execution order.
    /// </summary>
    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// After this, CharacterPrefabManager.Instance is null, so callers that keep using it have to
    /// check for null first.
    /// </summary>
    private void OnDestroy()
    {
        Instance = null;
    }
    #endregion
    
    public GameObject GetCharacterPrefab(UnitType unitType)
    {
        // Left null for any UnitType with no matching case here, and that null is returned as is,
        // so callers have to handle it.
        GameObject characterPrefab = null;

        // Z_ values come first and H_ values after. Each case reads one field of
        // CharacterPrefabSettings.Instance at call time, so that settings instance has to be
        // assigned before any matched lookup. Changing which field a case reads changes which
        // prefab that type gets.
        switch (unitType)
        {
            case UnitType.Z_Walker_Infected:
                characterPrefab = CharacterPrefabSettings.Instance._Z_Walker_Infected_Prefab;
                break;
            case UnitType.Z_Walker_Clown:
                characterPrefab = CharacterPrefabSettings.Instance._Z_Walker_Clown;
                break;
            case UnitType.Z_Walker_BiohazardSuit:
                characterPrefab = CharacterPrefabSettings.Instance._Z_Walker_BiohazardSuit;
                break;
            case UnitType.Z_Walker_Hobo:
                characterPrefab = CharacterPrefabSettings.Instance._Z_Walker_Hobo;
                break;
            case UnitType.Z_Walker_RiotCop:
                characterPrefab = CharacterPrefabSettings.Instance._Z_Walker_RiotCop;
                break;
            case UnitType.Z_Runner_BusinessMan:
                characterPrefab = CharacterPrefabSettings.Instance._Z_Runner_BusinessMan;
                break;
            case UnitType.Z_Runner_FireFighter:
                characterPrefab = CharacterPrefabSettings.Instance._Z_Runner_FireFighter;
                break;
            case UnitType.Z_Runner_Footballer:
                characterPrefab = CharacterPrefabSettings.Instance._Z_Runner_Footballer;
                break;
            case UnitType.Z_Runner_Prisoner:
                characterPrefab = CharacterPrefabSettings.Instance._Z_Runner_Prisoner;
                break;
            case UnitType.Z_Runner_Punk:
                characterPrefab = CharacterPrefabSettings.Instance._Z_Runner_Punk;
                break;
            case UnitType.H_Melee_Baseball:
                characterPrefab = CharacterPrefabSettings.Instance._H_Melee_Baseball_Prefab;
                break;
            case UnitType.H_Melee_Telecaster:
                characterPrefab = CharacterPrefabSettings.Instance._H_Melee_Telecaster_Prefab;
                break;
            case UnitType.H_Melee_Crowbar:
                characterPrefab = CharacterPrefabSettings.Instance._H_Melee_Crowbar_Prefab;
                break;
            case UnitType.H_Melee_Machete:
                characterPrefab = CharacterPrefabSettings.Instance._H_Melee_Machete_Prefab;
                break;
            case UnitType.H_Melee_Katana:
                characterPrefab = CharacterPrefabSettings.Instance._H_Melee_Katana_Prefab;
                break;
            case UnitType.H_Ranged_Revolver:
                characterPrefab = CharacterPrefabSettings.Instance._H_Ranged_Revolver_Prefab;
                break;
            case UnitType.H_Ranged_Shotgun:
                characterPrefab = CharacterPrefabSettings.Instance._H_Ranged_Shotgun_Prefab;
                break;
            case UnitType.H_Ranged_AssaultRifle:
                characterPrefab = CharacterPrefabSettings.Instance._H_Ranged_AssaultRifle_Prefab;
                break;
            case UnitType.H_Ranged_Sniper:
                characterPrefab = CharacterPrefabSettings.Instance._H_Ranged_Sniper_Prefab;
                break;
            case UnitType.H_Ranged_RPG:
                characterPrefab = CharacterPrefabSettings.Instance._H_Ranged_RPG_Prefab;
                break;
        }

        // The returned GameObject is the same reference held in the settings, not a new object.
        return characterPrefab;
    }
}

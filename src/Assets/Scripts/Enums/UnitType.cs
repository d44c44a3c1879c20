/// <summary>
/// Unit kinds, -1 invalid, then 0–9 zombies and 10–19 humans; UnitCaracManager casts each CSV row's
/// first column to this, so row ids must follow this order.
/// </summary>
public enum UnitType
{
    Invalid = -1,
    Z_Walker_Infected,
    Z_Walker_Clown,
    Z_Walker_BiohazardSuit,
    Z_Walker_Hobo,
    Z_Walker_RiotCop,
    Z_Runner_BusinessMan,
    Z_Runner_FireFighter,
    Z_Runner_Footballer,
    Z_Runner_Prisoner,
    Z_Runner_Punk,
    H_Melee_Baseball,
    H_Melee_Telecaster,
    H_Melee_Crowbar,
    H_Melee_Machete,
    H_Melee_Katana,
    H_Ranged_Revolver,
    H_Ranged_Shotgun,
    H_Ranged_AssaultRifle,
    H_Ranged_Sniper,
    H_Ranged_RPG
}

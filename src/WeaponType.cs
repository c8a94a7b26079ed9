/// <summary>
/// The kind of a held weapon. The values follow CharacterMovementController.WeaponBehaviour:
/// pickupWeapon turns a DistanceWeapon's Bow, Crossbow or HandCannon into that behaviour, and
/// every other weapon is used in melee. Slings are made as Bow weapons (their projectile keeps
/// its damage because the object name contains "Sling").
/// </summary>
public enum WeaponType
{
    Melee,
    Bow,
    Crossbow,
    Sling,
    HandCannon
}

using UnityEngine;

/// <summary>
/// Drives a character's upper-body animation layers and its attacks. Each entry of layers names an
/// Animator layer and how many attack animations it has; the layer of the weapon in hand has
/// weight 1 and all others 0.
/// </summary>
public class CharacterAnimationHelper : MonoBehaviour
{
    [System.Serializable]
    public class AnimationLayer
    {
        /// <summary>
        /// The Animator layer's name.
        /// </summary>
        public string name;
        /// <summary>
        /// Attack animations are IsAttacking 1 to attackAmount - 1; 0 means idle.
        /// </summary>
        public int attackAmount;
    }

    /// <summary>
    /// layers[0] is the bare-hand layer. A weapon uses the first layer whose name contains the
    /// weapon's name, else the first whose name contains its WeaponType (e.g. "Bow_Layer"), else
    /// layers[0].
    /// </summary>
    public AnimationLayer[] layers;

    /// <summary>
    /// The head bone: the aiming line and third-person shots follow its negative right axis.
    /// </summary>
    public Transform headBone;

    /// <summary>
    /// The left hand bone; a picked-up shield goes under its first child.
    /// </summary>
    public Transform leftHandBone;

    private Animator an;
    private Weapon currentWeapon;
    private int currentLayer;
    private bool weaponKnown;

    void Start()
    {
        // A weapon given before Start (pickupWeapon right after spawning) has already chosen the
        // layer; otherwise the one the movement controller holds, or bare hands.
        if (!weaponKnown)
        {
            Weapon weapon = null;
            CharacterMovementController controller = gameObject.GetComponent<CharacterMovementController>();
            if (controller != null && controller.currentWeapon != null)
            {
                weapon = controller.currentWeapon.GetComponent<Weapon>();
            }
            WeaponChanged(weapon);
        }
    }

    /// <summary>
    /// Sets the weight of the Animator layer with that name; unknown names are ignored.
    /// </summary>
    public void setAnimWeight(string layerName, float weight)
    {
        if (an == null)
        {
            an = gameObject.GetComponent<Animator>();
        }
        if (an == null || layerName == null)
        {
            return;
        }
        int index = an.GetLayerIndex(layerName);
        if (index >= 0)
        {
            an.SetLayerWeight(index, weight);
        }
    }

    /// <summary>
    /// Switches to the layer of the weapon now in hand (null: bare hands).
    /// </summary>
    public void WeaponChanged(Weapon weapon)
    {
        currentWeapon = weapon;
        weaponKnown = true;

        if (layers == null || layers.Length == 0)
        {
            return;
        }

        int index = 0;
        if (weapon != null)
        {
            string weaponName = weapon.name.Replace("(Clone)", "").Trim();
            int byName = -1;
            int byType = -1;
            for (int i = 0; i < layers.Length; i++)
            {
                if (layers[i].name == null)
                {
                    continue;
                }
                if (byName < 0 && weaponName.Length > 0 && layers[i].name.Contains(weaponName))
                {
                    byName = i;
                }
                if (byType < 0 && layers[i].name.Contains(weapon.type.ToString()))
                {
                    byType = i;
                }
            }
            if (byName >= 0)
            {
                index = byName;
            }
            else if (byType >= 0)
            {
                index = byType;
            }
        }

        currentLayer = index;
        for (int i = 0; i < layers.Length; i++)
        {
            setAnimWeight(layers[i].name, i == currentLayer ? 1f : 0f);
        }
    }

    /// <summary>
    /// The player's attack key. With a ranged weapon it starts the shot (the animation calls
    /// OnShoot or CrossbowShoot, then OnReloadingFinished clears it). Otherwise it starts a random
    /// swing of the current layer, unless one is still running; AttackFinished ends it, and while
    /// it runs the held weapon can hurt.
    /// </summary>
    public void attack()
    {
        if (an == null)
        {
            an = gameObject.GetComponent<Animator>();
        }
        if (an == null)
        {
            return;
        }

        bool ranged;
        CharacterMovementController controller = gameObject.GetComponent<CharacterMovementController>();
        if (controller != null)
        {
            ranged = controller.weaponBehaviour != CharacterMovementController.WeaponBehaviour.Melee;
        }
        else
        {
            ranged = currentWeapon != null && currentWeapon is DistanceWeapon;
        }

        if (ranged)
        {
            an.SetBool("IsShooting", true);
            return;
        }

        if (an.GetInteger("IsAttacking") != 0)
        {
            return;
        }

        int amount = 2;
        if (layers != null && layers.Length > currentLayer)
        {
            amount = layers[currentLayer].attackAmount;
        }
        // The int Range excludes its upper bound, so 1 to amount - 1 are picked.
        int attackIndex = amount > 1 ? Random.Range(1, amount) : 1;
        an.SetInteger("IsAttacking", attackIndex);
    }
}

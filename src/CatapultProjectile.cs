using UnityEngine;

/// <summary>
/// Stone, ballista bolt or cannon ball of a siege weapon. While loaded it is deactivated; once
/// launched its first collision deals hitDamage to what it hits.
/// </summary>
public class CatapultProjectile : MonoBehaviour
{
    /// <summary>
    /// The damage of a direct hit.
    /// </summary>
    public float hitDamage;

    /// <summary>
    /// While set, collisions are ignored: the loaded projectile rests on its weapon. The weapon
    /// clears it on launch and the first hit sets it again.
    /// </summary>
    [HideInInspector]
    public bool deactivated = true;

    /// <summary>
    /// Only the first contact after launch counts. The damage goes to every matching component on
    /// the hit object's root, as with a mortar shell's direct hit.
    /// </summary>
    private void OnCollisionEnter(Collision col)
    {
        if (deactivated)
        {
            return;
        }
        deactivated = true;

        if (col.transform.root != null)
        {
            Transform root = col.transform.root;
            if (root.GetComponent<HealthComponent>() != null)
            {
                root.GetComponent<HealthComponent>().addDamage(hitDamage);
            }
            if (root.GetComponent<Tower>() != null)
            {
                root.GetComponent<Tower>().addDamage(hitDamage);
            }
            if (root.GetComponent<CastleChunk>() != null)
            {
                root.GetComponent<CastleChunk>().addDamage(hitDamage);
            }
            if (root.GetComponent<Castle>() != null)
            {
                root.GetComponent<Castle>().addDamage(col.transform.gameObject, hitDamage);
            }
        }

        // The spent projectile lies where it stopped for a while, then is removed.
        Destroy(gameObject, 10f);
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controls the behaviour of mortar projectiles.
/// </summary>
public class MortarProjectile : MonoBehaviour
{
    /// <summary>
    /// The damage applyed to the terrain on impact.
    /// </summary>
    public float hitDamage;
    /// <summary>
    /// The damage applyed to nearby object of the impact.
    /// </summary>
    public float impactDamage;
    /// <summary>
    /// The range, in units, at which the impact damage gets applyed.
    /// </summary>
    public float impactDamageRange;
    /// <summary>
    /// The explosion particle prefab on impact.
    /// </summary>
    public GameObject explosionParticlePrefab;
    /// <summary>
    /// While set, collisions are ignored. It gets set again once the projectile hit something.
    /// </summary>
    [HideInInspector]
    public bool deactivated = true;

    /// <summary>
    /// Fires only once per projectile: the flag is raised before anything else, so a second contact
    /// in the same or a later physics step does nothing.
    /// </summary>
    private void OnCollisionEnter(Collision col)
    {

        if (!deactivated)
        {
            deactivated = true;
           // The burst is placed at the first contact point and rotated so its local up points
           // along world up, then removed after three seconds.
           GameObject instance = Instantiate(explosionParticlePrefab, col.contacts[0].point, Quaternion.Euler(new Vector3(-90, 0, 0)));
           Destroy(instance, 3f);

            // Direct-hit damage goes to every matching component on the hit object's root, so one
            // root carrying both a Tower and a Castle takes both hits.
            if (col.transform.root != null)
            {
                if (col.transform.root.GetComponent<HealthComponent>() != null)
                {
                    col.transform.root.GetComponent<HealthComponent>().addDamage(hitDamage);
                }
                if (col.transform.root.GetComponent<Tower>() != null)
                {
                    col.transform.root.GetComponent<Tower>().DestroyTower();
                }
                if (col.transform.root.GetComponent<CastleChunk>() != null)
                {
                    col.transform.root.GetComponent<CastleChunk>().DestroyChunk();
                }
                if (col.transform.root.GetComponent<Castle>() != null)
                {
                    // Castles take double the hit damage and are told which child object was
                    // struck.
                    col.transform.root.GetComponent<Castle>().addDamage(col.transform.gameObject, hitDamage * 2.0f);
                }
            }

            //give all objects nearby damage
            int layer = LayerMask.NameToLayer("Character_ArmatureCollider");
            // The sphere is centred on the projectile's own position, not on the contact point.
            Collider[] cols = Physics.OverlapSphere(gameObject.transform.position, impactDamageRange);
            // Siege weapons, towers and castles take the splash once each, however many of their
            // colliders lie in the sphere.
            HashSet<Transform> splashedRoots = new HashSet<Transform>();
            foreach (Collider c in cols)
            {
                if (c.GetComponent<HealthComponent>() != null)
                {
                    // A linear falloff: with range 10 and distance 5 the factor is 0.5, at
                    // distance 0 it is 1, and it is 0 for a collider whose centre lies beyond the range.
                    c.GetComponent<HealthComponent>().addDamage(impactDamage * Mathf.Max(0, impactDamageRange - Vector3.Distance(gameObject.transform.position, c.transform.position)) / impactDamageRange);
                        Rigidbody[] rigidbodys = c.GetComponentsInChildren<Rigidbody>();
                        foreach (Rigidbody rigid in rigidbodys)
                        {
                        // Explosion force is applied at the particle instance position with an
                        // upward modifier of 10 to every rigidbody under a damaged health holder.
                        rigid.AddExplosionForce(1000, instance.transform.position, impactDamageRange, 10);
                        }
                }

                // Hitting any part of a siege weapon damages its controlling unit instead, and
                // only when one is currently assigned.
                if(c.transform.root != null && c.transform.root.GetComponent<ISiegeWeapon>() != null && splashedRoots.Add(c.transform.root))
                {
                    GameObject controler = c.transform.root.GetComponent<ISiegeWeapon>().getControlUnit();
                    if (controler != null)
                    {
                        // Assumes the control unit carries a HealthComponent; without one this
                        // line throws.
                        controler.GetComponent<HealthComponent>().addDamage(impactDamage * Mathf.Max(0, impactDamageRange - Vector3.Distance(gameObject.transform.position, c.transform.position)) / impactDamageRange);
                        Rigidbody[] rigidbodys = c.GetComponentsInChildren<Rigidbody>();
                        foreach (Rigidbody rigid in rigidbodys)
                        {
                            rigid.AddExplosionForce(1000, instance.transform.position, impactDamageRange, 10);
                        }
                    }

                   
                }


                // Towers take a tenth of the area damage and castle chunks a hundredth, so area
                // splash barely affects structures compared with direct hits.
                if(c.transform.root.GetComponent<Tower>() != null && splashedRoots.Add(c.transform.root))
                {
                    c.transform.root.GetComponent<Tower>().addDamage(impactDamage * Mathf.Max(0, impactDamageRange - Vector3.Distance(gameObject.transform.position, c.transform.position)) / impactDamageRange * 0.1f);
                }

                if (c.transform.root.GetComponent<CastleChunk>() != null && splashedRoots.Add(c.transform.root))
                {
                    c.transform.root.GetComponent<CastleChunk>().addDamage(impactDamage * Mathf.Max(0, impactDamageRange - Vector3.Distance(gameObject.transform.position, c.transform.position)) / impactDamageRange * 0.01f);
                }
                
                if (c.transform.root.GetComponent<Castle>() != null)
                {
                    // The castle is credited with the directly struck object, not the collider
                    // found in the sphere.
                    if (splashedRoots.Add(c.transform.root))
                        c.transform.root.GetComponent<Castle>().addDamage(col.transform.gameObject, impactDamage * Mathf.Max(0, impactDamageRange - Vector3.Distance(gameObject.transform.position, c.transform.position)) / impactDamageRange * 0.01f);
                }
                else if (c.gameObject.layer != layer && c.GetComponent<Rigidbody>() != null)
                {
                    c.GetComponent<Rigidbody>().AddExplosionForce(1000, instance.transform.position, impactDamageRange, 5);
                }
            }
            //play sound
            SoundEffectController.playSoundEffect(SoundEffectController.EffectType.mortar_Explosion, col.contacts[0].point, 1f);

            // The trail is unparented so it can keep fading for five seconds after the projectile
            // is destroyed.
            if (gameObject.GetComponentInChildren<TrailRenderer>() != null)
            {
                TrailRenderer trail = gameObject.GetComponentInChildren<TrailRenderer>();
                trail.transform.SetParent(null);
                Destroy(trail.gameObject, 5);
            }
            Destroy(this.gameObject);
        }

           
        }
    }

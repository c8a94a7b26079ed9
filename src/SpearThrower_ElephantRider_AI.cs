/*
 * Spear thrower riding an elephant that attacks whatever the elephant's AI targets. Update
 * ragdolls and removes this script once the elephant is gone, and counts attackTimer down. It
 * starts the throw animation when a spear is in hand and the target is within 30 units. The
 * animation event calls ThrowSpear to launch the spear, and reload moves the next entry of spears
 * into the right hand until the array is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpearThrower_ElephantRider_AI : ElephantRider_AI
{
    private Animator an;
    private float attackTimer = 1;
    private bool loaded;
    public GameObject[] spears;
    private bool outOfAmmo = false;

    private GameObject spear;

    // Use this for initialization
    void Start()
    {
        an = gameObject.GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        // Without the elephant, the rider collapses into a full ragdoll and this script is
        // removed.
        if (elephant == null && gameObject.GetComponent<CharacterBodyParts>() != null)
        {
            gameObject.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
            Destroy(this);
            return;
        }

        if (attackTimer > 0)
            attackTimer -= Time.deltaTime;

        if (elephant != null && elephant.GetComponent<AI>().target != null && Vector3.Distance(elephant.GetComponent<AI>().target.transform.position, gameObject.transform.position) < 30 && loaded)
        {
            if(attackTimer <= 0 && spear != null)
            {
                // With a 3.5 s roll, the next spear is taken once the timer reaches 2, so 1.5 s
                // after this throw starts.
                attackTimer = Random.Range(3f, 4f);

                attack();
            }
        }
        // attackTimer starts at 1, so the first spear is taken on the first frame.
        if(!loaded && !outOfAmmo && attackTimer <= 2)
        {
            reload();
        }
    }

    private void attack()
    {
        int throwAnimation = 1;
        an.SetInteger("IsThrowing", throwAnimation);
    }

    //Wird durch das animation event aufgerufen
    private void ThrowSpear()
    {
        // Resetting the animator value keeps the throw animation from repeating.
        an.SetInteger("IsThrowing", 0);
        // With the target gone before the throw, the spear stays in hand for the next one.
        if (elephant.GetComponent<AI>().target == null)
            return;
        loaded = false;

        spear.transform.SetParent(null);
        Rigidbody r = spear.GetComponent<Rigidbody>();
        r.constraints = RigidbodyConstraints.None;
        spear.transform.LookAt(elephant.GetComponent<AI>().target.transform);
        spear.GetComponent<Weapon>().lastOwner = gameObject;
        // Both the rider and the elephant are recorded as owners of the thrown spear.
        spear.GetComponent<Weapon>().secondLastOwner = elephant.gameObject;
        spear.GetComponent<Weapon>().cutEnemy = false;

        Vector3 targetPos = elephant.GetComponent<AI>().target.transform.position;
        targetPos.y += 1.5f;
        // The spear flies for 1 s toward a point 1.5 units above the target.
        spear.GetComponent<Rigidbody>().velocity = Math3D.trajectoryVelocity(spear.transform.position, targetPos, 1f);

        spear.GetComponent<Weapon>().isThrowing = true;

        spear.AddComponent<FreezeOnImpact>();

        // Clearing spear blocks further throws until reload arms a new one.
        spear = null;
    }

    private void reload()
    {
        if (spears == null || spears.Length == 0)
            return;
        //select spear
        loaded = true;
        GameObject tmpSpear = spears[0];
        // The first spear is taken and the array is compacted, so spears[0] always holds the next
        // one.
        spears[0] = null;
        spears = removeEmpty(spears);

        //assign spear to hand
        tmpSpear.transform.SetParent(gameObject.GetComponent<CharacterBodyParts>().rightHand.transform);
        //Set Character Spear to RightHand
        tmpSpear.GetComponent<Weapon>().blockStart = false;
        tmpSpear.GetComponent<Weapon>().Start();

        spear = tmpSpear;

        // Once the array is empty, outOfAmmo stops any further reload.
        if (spears == null || spears.Length == 0)
            outOfAmmo = true;

        //Ignore own feets
        foreach(BoxCollider b in gameObject.GetComponentsInChildren<BoxCollider>())
        {
            // The spear ignores the box colliders of both the rider and the elephant, so it does
            // not hit its own carrier.
            Physics.IgnoreCollision(tmpSpear.GetComponent<BoxCollider>(), b);
        }
        foreach (BoxCollider b in elephant.GetComponentsInChildren<BoxCollider>())
        {
            Physics.IgnoreCollision(tmpSpear.GetComponent<BoxCollider>(), b);
        }
    }

    /// <summary>
    /// Returns a new array without null entries, keeping their order.
    /// </summary>
    private GameObject[] removeEmpty(GameObject[] source)
    {
        List<GameObject> res = new List<GameObject>();
        for (int i = 0; i < source.Length; i++)
        {
            if (source[i] != null)
                res.Add(source[i]);
        }
        return res.ToArray();
    }
}

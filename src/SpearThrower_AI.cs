/*
 * Fighter that throws its single spear first and then fights in melee. The first OnAttackPossible
 * launches the spear and shrinks attackDistance to afterThrowAttackDistance. Later calls play
 * random attack animations on a cooldown that only counts down after the throw.
 */
using UnityEngine;

public class SpearThrower_AI : AI
{
    public float afterThrowAttackDistance = 1.2f;
    public GameObject spear;
    private bool hasThrown = false;

    [Header("Attack")]
    public float attackInterval = 0.3f;
    public float randomIntervalVariation;
    private float attackTimer;
    private Animator an;

    // Use this for initialization
    void Start()
    {
        an = gameObject.GetComponent<Animator>();
        base.Start();
    }

    // Update is called once per frame
    void Update()
    {
        // attackTimer starts at 0, so the first melee swing can come on the frame after the throw.
        if(hasThrown) if (attackTimer > 0)
                attackTimer -= Time.deltaTime;

        
        base.Update();
    }

    public override void OnAttackPossible()
    {
        if(hasThrown)
        {
            if (attackTimer <= 0)
            {
                attackTimer = Random.Range(attackInterval - randomIntervalVariation, attackInterval + randomIntervalVariation);

                // The integer range excludes its max, giving 1 to attackAmount - 1.
                int attackAnimation = Random.Range(1, attackAmount);
                an.SetInteger("IsAttacking", attackAnimation);

                Invoke("resetAttackAnimation", attackInterval - 0.05f);
            }
        }
        else
        {
            hasThrown = true;
            spear.transform.SetParent(null);
            spear.transform.LookAt(target.transform);
            spear.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
            spear.GetComponent<Weapon>().lastOwner = gameObject;

            Vector3 targetPos = target.transform.position;
            targetPos.y += 1.5f;
            // The spear flies for a fixed 0.75 s toward a point 1.5 units above the target.
            spear.GetComponent<Rigidbody>().velocity = Math3D.trajectoryVelocity(spear.transform.position, targetPos, 0.75f);

            spear.GetComponent<Weapon>().isThrowing = true;

            spear.AddComponent<FreezeOnImpact>();

            // Base Update only attacks within attackDistance, so 2.5 shrinks to 1.2 and the unit
            // must close in.
            attackDistance = afterThrowAttackDistance;
        }
    }

    private void resetAttackAnimation()
    {
        an.SetInteger("IsAttacking", 0);
    }
}

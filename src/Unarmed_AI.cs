/*
 * Unarmed fighter on top of AI. A cooldown counted down before base.Update runs limits how often
 * OnAttackPossible plays a random attack animation; it does not call enableDamage.
 */
using UnityEngine;

public class Unarmed_AI : AI
{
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
        if (attackTimer > 0)
            attackTimer -= Time.deltaTime; 

        base.Update();
    }

    public override void OnAttackPossible()
    {
        if (attackTimer <= 0)
        {
            // The cooldown is rolled in attackInterval ± randomIntervalVariation, so 0.3 ± 0.1
            // gives 0.2 to 0.4 s.
            attackTimer = Random.Range(attackInterval-randomIntervalVariation, attackInterval+randomIntervalVariation);
            // The integer Random.Range excludes its max, giving 1 to attackAmount - 1.
            int attackAnimation = Random.Range(1, attackAmount);
            an.SetInteger("IsAttacking", attackAnimation);

            Invoke("resetAttackAnimation", attackInterval - 0.05f);
        }
    }

    private void resetAttackAnimation()
    {
        an.SetInteger("IsAttacking", 0);
    }
}

/*
 * Melee fighter on top of AI. Its own attackTimer, counted down before base.Update runs, limits
 * how often OnAttackPossible starts a random attack animation and arms the weapon damage.
 */
using UnityEngine;

public class MeleeAI : AI
{
    [Header("Attack")]
    public float attackInterval = 0.3f;
    public float randomIntervalVariation;
    private float attackTimer;
    private GameObject player;
    private Animator an;

    // Use this for initialization
    void Start()
    {
        player = GameObject.Find("Character");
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

            // The integer Random.Range excludes its max, giving 1 to attackAmount - 1, or 1 when
            // attackAmount is 1.
            int attackAnimation = Random.Range(1, attackAmount);
            an.SetInteger("IsAttacking", attackAnimation);

            // The reset uses the base interval, not the rolled cooldown.
            Invoke("resetAttackAnimation", attackInterval - 0.05f);
            // After 0.1 s, enableDamage turns weapon damage on and clears the list of units
            // already hit.
            Invoke("enableDamage", 0.1f);
        }
    }

    private void resetAttackAnimation()
    {
        an.SetInteger("IsAttacking", 0);
    }
}

using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using FensaRel.AI;

//Target: all AI scripts need a target, so do not warp this class in a namespace

#region AI Main Class
public class AI : MonoBehaviour
{
    #region Player Interaction Settings
    /// <summary>
    /// Attacks start only when the distance to the target lies between minAttackDistance and
    /// attackDistance.
    /// </summary>
    public float minAttackDistance = 0;
    public float attackDistance = 2.5f, reload = 1.0f;

    public float minTargetDist = 10;

    // controls to attack the targets with the weapons
    public List<GameObject> enemies;
    #endregion

    #region AI Settings
    public float speed = 1.32f, defaultSpeed = 0, pushPower = 33, pushReceivedReduction = 0.75f;

    public GameObject target;                                               //The Target of this AI
    public float defaultTargetValue;

    [HideInInspector]
    public int attackAmount;

    // used to control the movement 
    public float timeDelay = 1;
    #endregion

    #region Other Settings
    public LayerMask value_layermask;

    private Transform enemy;
    private Vector3 vel;

    //Other Stuff
    private Animator an;
    private RaycastHit hit;

    private bool checkMovPossible;

    public CharacterController characterController;
    #endregion

    public void Start()
    {
        if (GetComponent<Unit>() != null)
            defaultTargetValue = GetComponent<Unit>().targetValue;
        else if (GetComponent<UnitGroup>() != null)
            defaultTargetValue = GetComponent<UnitGroup>().targetValue;

        //assign the own Animator component to the variable
        an = gameObject.GetComponent<Animator>();

        // Siege rams skip the target pick at start.
        if (GetComponent<SiegeRam_AI>() == null)
            determineTarget(false);

        //Get weapons and remove component, because it is not required anymore
        Destroy(GetComponent<TakeWeaponController>());

        // A fresh controller runs its Start once to equip the unit and is then removed.
        var script = gameObject.AddComponent<TakeWeaponController>();
        script.defaultScript = true;
        script.hasItem = true;
        script.Start();
        Destroy(script);

        if (gameObject.GetComponent<Unit>() != null)
        {
            if (gameObject.GetComponent<Unit>().team == UnitTeam.ENEMY)
            {
                // Enemy units share their target through Unit.AITarget; this happens only once, at
                // start.
                gameObject.GetComponent<Unit>().AITarget = target;
            }
        }

        characterController = GetComponent<CharacterController>();
    }

    /// <summary>
    /// Moves the running animation by line of sight and triggers OnAttackPossible in range; pause
    /// or a missing target stops it.
    /// </summary>
    public void Update()
    {
        //if there is a target, do the following
        if (target != null && !Battle.BattlePause && !Pausemenu.paused /*need this for tutorial stuff, if pausemenu is used as dialog*/)
        {
            checkMovPossible = false;
            //drawing a ray between the enemy and the target
            Debug.DrawRay(this.transform.position + new Vector3(0, 1, 0), Vector3.Normalize(target.transform.position - (transform.position + new Vector3(0, 1, 0))) * attackDistance, Color.yellow);

            //check if there is no object between the target and the ai
            if (Physics.Raycast(this.transform.position + new Vector3(0, 1, 0), Vector3.Normalize(target.transform.position - (transform.position + new Vector3(0, 1, 0))), out hit, attackDistance * 10, value_layermask.value))
            {
                if (hit.collider != null)
                {
                    //get the gameobject the ai hits with his raycast
                    GameObject hitObject = hit.transform.gameObject;

                    // Running is on only when the ray's first hit is tagged Player.
                    if (hitObject.tag == "Player")
                    {
                        checkMovPossible = true;

                        an.SetBool("IsRunning", true);
                    }
                    else
                    {
                        an.SetBool("IsRunning", false);
                    }
                }
            }

            //If the ai comes close to the target, the attack animation has to be played

            bool hitmap = false;
            // Any hit on the mask within attackDistance blocks the attack, except the target itself.
            if (Physics.Raycast(this.transform.position + new Vector3(0, 1, 0), Vector3.Normalize(target.transform.position - (transform.position + new Vector3(0, 1, 0))) * attackDistance, out hit, attackDistance, value_layermask.value) && !hit.transform.IsChildOf(target.transform))
            {
                hitmap = true;
            }

            //Distance to target to attack

            if (Vector3.Distance(this.transform.position, target.transform.position) < attackDistance && Vector3.Distance(this.transform.position, target.transform.position) > minAttackDistance && !hitmap)
            {
                this.transform.LookAt(new Vector3(target.transform.position.x, this.transform.position.y, target.transform.position.z));

                //Call trigger script to start attack action
                OnAttackPossible();
            }
        }
        else
        {
            an.SetBool("IsRunning", false);

            // IsAttacking -1 stops the attack animation while there is no target or the game is
            // paused.
            this.GetComponent<Animator>().SetInteger("IsAttacking", -1);

            if (Physics.Raycast(this.transform.position + new Vector3(0, 1, 0), this.transform.TransformDirection(Vector3.forward), out hit,
                attackDistance * 10, value_layermask.value) && hit.collider != null)
            {
                GameObject hitObject = hit.transform.gameObject;

                if (hitObject.tag == "Player")
                    Debug.LogWarning("Check if happens with catapults, if yes, then remove this warning");
            }
        }
    }

    #region Target Determination Functions
    //an important function, which allows the ai to attack units etc...
    public void determineTarget(bool lookDirectly)
    {
        //to get rid of the error --> index out of range!
        if (enemies.Count != 0 && enemies != null)
        {
            for (int i = 0; i < enemies.Count; i++)
            {
                // The loop does not stop at a match, so the last living enemy in the list becomes
                // the target.
                if ((enemies[i] != null) && enemies[i].GetComponent<Unit>() != null && enemies[i].GetComponent<Unit>().isDead == false)
                {
                    target = enemies[i];
                    enemy = enemies[i].transform;
                }
            }

            // No living enemy in the list: no target to look at.
            if (target == null)
                return;

            if (lookDirectly)
            {
                this.transform.LookAt(target.transform);
            }
            else
            {
                this.transform.LookAt(new Vector3(target.transform.position.x, this.transform.position.y, target.transform.position.z));
            }
        }
        else
        {
            // With no known enemies, the list is rebuilt from Battle and a random enemy is picked.
            findAIEnemies();

            if (enemies.Count != 0)
            {
                target = enemies[Random.Range(0, enemies.Count)];
                enemy = target.transform;
            }
        }
    }


    //Additional function of determineTarget to find enemies of the AI

    public void findAIEnemies()
    {
        // A copy of Battle.enemies, so the removals below leave the shared list as it is.
        enemies = new List<GameObject>(Battle.enemies);

        while (enemies.Contains(null))
            enemies.Remove(null);

        // The loop walks a copy, so removals from enemies do not shift the indexes being read.
        List<GameObject> tmpSource = new List<GameObject>(enemies);

        // A unit group has no Unit to tell its team by, so its list stays as it is.
        if (gameObject.GetComponent<Unit>() == null)
            return;

        if (gameObject.GetComponent<Unit>().team == UnitTeam.ENEMY)
        {
            for (int i = 0; i < tmpSource.Count; i++)
            {
                if (tmpSource[i].GetComponent<Unit>() != null && tmpSource[i].GetComponent<Unit>().team == UnitTeam.ENEMY)
                    enemies.Remove(tmpSource[i]);
            }
        }
        else if (gameObject.GetComponent<Unit>().team == UnitTeam.ALLY)
        {
            for (int i = 0; i < tmpSource.Count; i++)
            {
                if (tmpSource[i].GetComponent<Unit>() != null && tmpSource[i].GetComponent<Unit>().team == UnitTeam.ALLY)
                    enemies.Remove(tmpSource[i]);
            }
        }
    }

    //Sets the target that has the lowest health
    public void setLowestHealthTarget()
    {
        // This checks only that the first entry is not null; later nulls are skipped in the loop.
        if (enemies.Count != 0 && enemies[0] != null)
        {
            for (int i = 0; i < enemies.Count; i++)
            {
                if ((enemies[i] != null) && enemies[i].GetComponent<Unit>() != null && enemies[i].GetComponent<Unit>().isDead == false)
                {
                    target = enemies[i];
                    enemy = enemies[i].transform;
                    float lowestHealth = enemies[i].GetComponent<Unit>().hp;

                    // Takes the lowest hp of the living units in the list.
                    foreach(var e in enemies)
                    {
                        if(e != null && e.GetComponent<Unit>() != null && e.GetComponent<Unit>().isDead == false && e.GetComponent<Unit>().hp < lowestHealth)
                        {
                            lowestHealth = e.GetComponent<Unit>().hp;
                            target = e;
                        }
                    }
                }
            }

            this.transform.LookAt(new Vector3(target.transform.position.x, this.transform.position.y, target.transform.position.z));
        }
        else
        {
            findAIEnemies();

            if (enemies.Count != 0)
            {
                target = enemies[Random.Range(0, enemies.Count)];
                enemy = target.transform;
            }
        }
    }
    #endregion

    //controls to attack the targets with the weapon
    /*
     1) play attack animation in animator  
     2) in animator after 75% of attack enable attackcollider
    */
    public virtual void OnAttackPossible()
    {
    }

    /// <summary>
    /// Clears the hit record and arms both hand weapons; the left weapon must exist, the right is
    /// optional.
    /// </summary>
    public void enableDamage()
    {
        GetComponent<TakeWeaponController>().playerLeftWeapon.GetComponent<Weapon>().hasDamage = true;
        GetComponent<TakeWeaponController>().playerLeftWeapon.GetComponent<Weapon>().alreadyDamaged.Clear();

        if (GetComponent<TakeWeaponController>().playerRightWeapon != null)
        {
            GetComponent<TakeWeaponController>().playerRightWeapon.GetComponent<Weapon>().hasDamage = true;
            GetComponent<TakeWeaponController>().playerRightWeapon.GetComponent<Weapon>().alreadyDamaged.Clear();
        }
    }

    #region AI Movement
    /// <summary>
    /// Pushes a rigidbody the unit runs into, using the unit's velocity in the push direction.
    /// </summary>
    public void AICollidingCharacter(ControllerColliderHit actHit)
    {
        vel = actHit.controller.velocity;

        vel.Normalize();
        Rigidbody body = actHit.collider.attachedRigidbody;

        Vector3 push_dir = new Vector3(actHit.moveDirection.x, 0, actHit.moveDirection.z);
        float dot = Vector3.Dot(vel, push_dir);

        // Only the part of the velocity that points into the object counts; moving away pushes
        // nothing.
        if (dot > 0)
        {
            vel = vel * (dot);
        }
        else
        {
            vel = new Vector3(0, 0, 0);
        }

        // The speed is scaled by pushPower/mass, e.g. 33 on a body of mass 11 gives three times
        // the speed.
        body.velocity = ((push_dir * 0) + vel + ((Physics.gravity * 0.5f))) * (pushPower / body.mass);
    }
    #endregion
}
#endregion

#region AStar Algorithm
namespace FensaRel.AI //Wegfindung
{
    public class Node
    {
        public float x, y, z;

        public Node()
        {

        }
    }
}
#endregion

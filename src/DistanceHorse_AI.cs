/*
 * A horse ridden by a unit. It fits its attack ranges around a ranged rider's ranges, keeps the
 * rider on a saddle point every frame, and runs the shared AI only when the rider is not
 * player-moved.
 */
using UnityEngine;

public class DistanceHorse_AI : Horse_AI {


    AI super;

    void Start() {


        gameObject.GetComponent<Horse_AI>().Start();




        // A Distance_AI rider with attackDistance 20 and followDistance 10 gives the horse 22 and
        // 8, and that rider records this horse as its animal.
        if (rider != null) {

            if (rider.GetComponent<Distance_AI>() != null) {
                minAttackDistance = 0;
                attackDistance = rider.GetComponent<Distance_AI>().attackDistance + 2;
                followDistance = rider.GetComponent<Distance_AI>().followDistance - 2;
                rider.GetComponent<Distance_AI>().animal = gameObject;
            }

            // isOnPlatform makes a Distance_AI rider skip its own base.Update.
            rider.GetComponent<AI>().isOnPlatform = true;

        }



        super = gameObject.GetComponent<AI>();
    }


    void Update() {


        if (rider != null) {

            // The rider is put in the saddle before anything else, and again once the horse has
            // moved, so it does not trail a frame behind.
            rider.transform.position = riderSpawnPos.transform.position;
            rider.transform.rotation = Quaternion.Euler(gameObject.transform.rotation.eulerAngles + riderRotation);

            // A rider with a CharacterMovementController takes over: the horse only falls under
            // gravity and skips its AI.
            if (rider.GetComponent<CharacterMovementController>() != null) {

                if (!characterController.isGrounded) {
                    characterController.Move(Vector3.down * 9.81f * Time.deltaTime);
                }
                return;
            }
        } else {
            // Without a rider the horse stands still and runs no AI.
            if (!ignoreAnimations) {
                animator.SetBool("IsWalking", false);
            }
            return;
        }




        super.Update();
        rider.transform.position = riderSpawnPos.transform.position;
        rider.transform.rotation = Quaternion.Euler(gameObject.transform.rotation.eulerAngles + riderRotation);
    }

    void OnDestroy() {
        if (rider != null) {
            if (rider.GetComponent<CharacterBodyParts>() != null)
                rider.GetComponent<CharacterBodyParts>().createCompleteRagdoll();
        }
    }

}

using UnityEngine;

public class EnemyAnimationHelper : CharacterAnimationHelper {

	/// <summary>
	/// The selected index of the AnimationLayer
	/// </summary>
	[Header ("The Layerindex for the enemy to use")]
	public int selectedLayerIndex;


	/// <summary>
	/// Used to check if the enemy is a enemy with distance attack or not
	/// </summary>
	public bool distanceEnemy;


	/// <summary>
	/// Boolean if the difficulty based quality should use the new and faster 1D Blend Tree animation controller.<br>
	/// Must be activated for skin sharing.</br>
	/// </summary>
	public bool useHighPerformanceAnimationController = true;


	private void Start () {


		// Activate the selected layer and deactivate all others
		if(!useHighPerformanceAnimationController) {
			// Every layer weight is set to 0 and then only the selected layer is set to 1. This
			// happens only for the layered controller.
			for(int i=0; i < layers.Length; i++) {
				setAnimWeight(layers[i].name, 0f);
				if(i == selectedLayerIndex) setAnimWeight(layers[i].name, 1f);
			}
		}

		if(!distanceEnemy){
			// By default distance enemies need animation events and melee enemies not. They are dissabled for optimization on melee enemies, because they have no animation events.
			gameObject.GetComponent<Animator>().fireEvents = false; 
		}

		// Set the selected AttackAmount in the AI
		if(gameObject.GetComponent<AI>() != null) {
			// selectedLayerIndex must be a valid index into layers even when the layered
			// controller is not used.
			gameObject.GetComponent<AI>().attackAmount = layers[selectedLayerIndex].attackAmount;
		}

		// Destroy this script because it's not needed anymore
		Destroy(this);
	}
}

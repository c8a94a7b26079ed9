/*
 * Adds delayed calls to any MonoBehaviour, each run as a coroutine on that behaviour. One overload
 * finds a public method by name through reflection and passes it one options argument; the other
 * runs a delegate. A delay of zero or less skips the wait, which uses scaled time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System;

namespace UnityEngine{

	public static class ExtensionMethods {
		
		public static void SuperInvoke (this MonoBehaviour behaviour, string method, float delay, object options){
			behaviour.StartCoroutine(internal_SuperInvoke(behaviour,method,delay, options));
		}



		public static void SuperInvoke (this MonoBehaviour behaviour, Action action, float delay){
			behaviour.StartCoroutine(internal_SuperInvoke(behaviour,action,delay));
		}
		
		
		private static IEnumerator internal_SuperInvoke (this MonoBehaviour behaviour, string method, float delay, object options){

			if(delay > 0.0f)
				yield return new WaitForSeconds(delay);
			
			MethodInfo info = behaviour.GetType().GetMethod(method);
			
			if (info == null){
				Debug.LogError(behaviour.gameObject.name+" has no receiver for " + method, behaviour);
				yield break;
			}
			
			// Exactly one argument is passed, so the target method must take a single parameter
			// that accepts options; an unknown name is logged against the behaviour and the call
			// is dropped.
			info.Invoke(behaviour, new object[] { options });
			
			yield return null;
			
		}

		
		private static IEnumerator internal_SuperInvoke (this MonoBehaviour behaviour, Action action, float delay){
			
			if(delay > 0.0f)
				yield return new WaitForSeconds(delay);
			
			action.Invoke();
			
			yield return null;
			
		}
		
	}


}

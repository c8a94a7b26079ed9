using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;

/// <summary>
/// Idle unit that never reacts when an attack is possible.
/// </summary>
public class Empty_AI : AI {
    // Use this for initialization
    void Start () {
        base.Start();
    }

    public override void OnAttackPossible() {
        //Nothing
    }
}

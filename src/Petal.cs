/*
 * An activatable entity whose activation point is its parent's position; it forwards each
 * activation to the Tapped handler.
 */
using UnityEngine;
using Lantevan;

public class Petal : Entity {
    public System.Action<Character> Tapped;
    public override Vector2 GetActivatePosition() {
        return gameObject.transform.parent.transform.position;
    }
    public override void Activate(Character character) {

        base.Activate(character);
        Tapped.Invoke(character);      // dispatch a special event

    }

}

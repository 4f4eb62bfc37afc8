/*
 * Caps the rigidbody's linear speed at maxVelocity by rescaling its velocity each physics step.
 * The angular speed cap is set once, on Awake.
 */
using UnityEngine;
public class LimitPhysics : MonoBehaviour {
    public float maxVelocity; // maximum physics speed
    public float maxAngularVelocity; // maximum limb speed in Radians
    Rigidbody body;

    void Awake() {
        body = GetComponent<Rigidbody>();
        body.maxAngularVelocity = maxAngularVelocity;
    }
    public void FixedUpdate() {
        if (body.velocity.magnitude > maxVelocity)
            body.velocity = body.velocity.normalized * maxVelocity;
    }
}

/*
 * Makes a falling leaf flutter by adding forces and torques to a child Rigidbody each frame. Six
 * TweeningForce values drift at random between their bounds. They vary the upward lift at four
 * points around the leaf and add torque about x and z. Lift grows with how level the leaf lies and
 * how fast it falls, tilt gives sideways force and righting torque while falling, and horizontal
 * velocity is damped.
 */
using UnityEngine;
using System;

[SelectionBase]
public class LeafPhysics : MonoBehaviour
{
    private Rigidbody body;
    public bool Debug;

    public float TorqueScale = 1.0f;
    public float TorqueBounds = 5.0f;
    public float TorqueSideScale = 1.0f;
    public float SideRestitution = 0.5f;
    public float BaseWindForce = 10.0f;
    public float AnglePow = 2.0f;

    private TweeningForce PlusX, MinusX, PlusZ, MinusZ;
    private TweeningForce TorqueX, TorqueZ;

    void Start()
    {
        body = GetComponentInChildren<Rigidbody>();

        PlusX = new(0.0f, 1.0f, 0.5f, 2.0f);
        MinusX = new(0.0f, 1.0f, 0.5f, 2.0f);
        PlusZ = new(0.0f, 1.0f, 0.5f, 2.0f);
        MinusZ = new(0.0f, 1.0f, 0.5f, 2.0f);
        TorqueX = new(-1.0f, 1.0f, 0.5f, 2.0f);
        TorqueZ = new(-1.0f, 1.0f, 0.5f, 2.0f);
    }

    /// <summary>
    /// A value that moves toward a random target in [min, max] at a random speed in [minMoveSpeed,
    /// maxMoveSpeed], and picks a new target and speed when it arrives.
    /// </summary>
    private class TweeningForce
    {
        private float min;
        private float max;
        private float minMoveSpeed;
        private float maxMoveSpeed;

        private float current;
        private float target;
        private float speed;

        public TweeningForce(float min, float max, float minMoveSpeed, float maxMoveSpeed)
        {
            this.min = min;
            this.max = max;
            this.minMoveSpeed = minMoveSpeed;
            this.maxMoveSpeed = maxMoveSpeed;
            this.current = UnityEngine.Random.Range(min, max);
            UpdateTarget();
        }

        public float Current { get { return current; } }

        private void UpdateTarget()
        {
            this.target = UnityEngine.Random.Range(min, max);
            this.speed = UnityEngine.Random.Range(minMoveSpeed, maxMoveSpeed);
        }

        public void Update(float timeElapsed)
        {
            var change = speed * timeElapsed;
            // Snaps to the target when this frame's step would reach it: current 0.2, target 0.5,
            // speed 1 and dt 0.4 give change 0.4 ≥ 0.3, so current becomes 0.5.
            if (change >= Math.Abs(current - target))
            {
                current = target;
                UpdateTarget();
            }
            else
            {
                var step = Math.Max(-change, Math.Min(change, target - current));
                current += step;
            }
        }
    }

    void Update()
    {
        foreach (var force in new[] { PlusX, MinusX, PlusZ, MinusZ, TorqueX, TorqueZ })
        {
            force.Update(Time.deltaTime);
        }
        // Lift opposes vertical speed and peaks when the leaf lies flat, with up.y near ±1; while
        // rising, -velocity.y is negative, so the force pushes down.
        float wind = BaseWindForce * Mathf.Pow(Mathf.Abs(transform.up.y), AnglePow) * -body.velocity.y;
        // Unequal multipliers at points 0.4 units off centre on ±x and ±z tip the leaf and make it
        // wobble.
        body.AddForceAtPosition(Vector3.up * wind * (1 + PlusX.Current), transform.position + Vector3.right * 0.4f);
        body.AddForceAtPosition(Vector3.up * wind * (1 + MinusX.Current), transform.position - Vector3.right * 0.4f);
        body.AddForceAtPosition(Vector3.up * wind * (1 + PlusZ.Current), transform.position + Vector3.forward * 0.4f);
        body.AddForceAtPosition(Vector3.up * wind * (1 + MinusZ.Current), transform.position - Vector3.forward * 0.4f);

        var torqueX = -transform.up.x;
        var torqueZ = -transform.up.z;
        // Only downward speed drives the side force and torque below, so a rising leaf gets
        // neither.
        var fall = Math.Max(0, -body.velocity.y);

        body.AddRelativeForce(fall * new Vector3(torqueX * TorqueSideScale, 0, torqueZ * TorqueSideScale));
        body.AddRelativeTorque(fall * new Vector3(Mathf.Max(-TorqueBounds, Mathf.Min(TorqueBounds, torqueX * TorqueScale * 1.2f)) + TorqueX.Current * 0.5f, 0, Mathf.Max(-TorqueBounds, Mathf.Min(TorqueBounds, torqueZ * TorqueScale)) + TorqueZ.Current * 0.5f));

        body.AddForce(new Vector3(-body.velocity.x, 0, -body.velocity.z) * SideRestitution);
    }
}

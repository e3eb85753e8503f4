/*
 * Spawns copies of Leaf at random points in a flat disc around this object at a steady rate, each
 * with a small random tilt and a random heading, and destroys the oldest when there are more than
 * MaxLeaves.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeafSpawner : MonoBehaviour
{
    public LeafPhysics Leaf;
    public float Radius = 3.0f;
    public float Rate = 5.0f; // Leaves per second
    public int MaxLeaves = 100; // The oldest goes when there are more

    private float time = 0.0f;

    private List<LeafPhysics> leaves = new();

    void Start() { }

    // Update is called once per frame
    void Update()
    {
        var period = 1.0f / Rate;
        time += Time.deltaTime;
        // Catches up on built-up time by spawning several leaves in one frame: Rate 5 gives a 0.2
        // s period, so a 0.5 s frame spawns two and carries 0.1 s over.
        while (time > period)
        {
            time -= period;
            var circlePoint = Random.insideUnitCircle;
            var newPos = transform.position + new Vector3(circlePoint.x * Radius, 0, circlePoint.y * Radius);

            var leaf = Instantiate(Leaf);
            leaves.Add(leaf);
            while (leaves.Count > MaxLeaves)
            {
                Destroy(leaves[0].gameObject);
                leaves.RemoveAt(0);
            }
            leaf.transform.position = newPos;
            leaf.transform.rotation = Quaternion.Euler(new(
                (Random.value - 0.5f) * 25,
                Random.value * 360,
                (Random.value - 0.5f) * 25
            ));
        }
    }
}

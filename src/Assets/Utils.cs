/*
 * Projects an object's position, taken relative to the camera, onto the camera's right, up and
 * forward axes, giving its x and y in the view plane and its depth along the view.
 */
using UnityEngine;

public static class Utils
{
    public static float GetDepthInOrthoCam(GameObject g, Camera c)
    {
        return Vector3.Dot(g.transform.position - c.transform.position, c.transform.forward);
    }

    public static Vector2 GetPosInOrthoCam(GameObject g, Camera c)
    {
        var x = Vector3.Dot(g.transform.position - c.transform.position, c.transform.right);
        var y = Vector3.Dot(g.transform.position - c.transform.position, c.transform.up);
        return new(x, y);
    }
}

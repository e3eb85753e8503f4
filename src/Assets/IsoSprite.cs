/*
 * A sprite that IsoHandler re-depths each frame by reading this object's position and moving Mesh;
 * it registers on Start and unregisters on destroy.
 */
using UnityEngine;

public class IsoSprite : MonoBehaviour
{
    internal float CameraDepth;
    public GameObject Mesh;

    void Start()
    {
        var handler = FindObjectOfType<IsoHandler>();
        handler.AddIsoSprite(this);
    }

    void OnDestroy()
    {
        var handler = FindObjectOfType<IsoHandler>();
        if (handler != null)
        {
            handler.RemoveIsoSprite(this);
        }
    }

    void Update() { }
}

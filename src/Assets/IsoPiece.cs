/*
 * Marks an object that sprites can be hidden behind in IsoHandler's ordering; it registers on
 * Start and unregisters on destroy if a handler still exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class IsoPiece : MonoBehaviour
{
    /// <summary>
    /// When true, IsoHandler uses Depth instead of the measured camera depth.
    /// </summary>
    public bool ManualDepth = false;
    public float Depth = 0;
    public GameObject LinkedImage;

    internal float CameraDepth;
    internal List<IsoSprite> Behind = new();

    void Start()
    {
        var handler = FindObjectOfType<IsoHandler>();
        handler.AddIsoPiece(this);
    }

    void OnDestroy()
    {
        var handler = FindObjectOfType<IsoHandler>();
        if (handler != null)
        {
            handler.RemoveIsoPiece(this);
        }
    }

    void Update() { }
}

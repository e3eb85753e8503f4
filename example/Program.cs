// The start: builds a scene as the Unity editor would, runs 100 frames of 0.02 s and prints what
// the scripts computed.
using System;
using System.Linq;
using UnityEngine;

// MainCamera also adds the IsoHandler. The handler's Start finds the camera by the name "Main
// Camera".
var camera = Editor.MainCamera();
var pieces = new[] { Editor.Piece("piece A", new(0, 0, 0)), Editor.Piece("piece B", new(3, 0, 0)) };
var sprites = new[]
{
    Editor.Sprite("sprite behind A", new(-1, -1, 1)),
    Editor.Sprite("sprite behind B", new(2, -1, 1)),
    Editor.Sprite("sprite in front", new(2, 2, -2)),
};
var spawner = Editor.Add<LeafSpawner>("LeafSpawner", new(0, 10, 0));
spawner.Leaf = Editor.Leaf();

for (var frame = 0; frame < 100; frame++)
{
    Engine.Frame(0.02f);
}

Console.WriteLine("Draw order, far to near (depth along the camera axis):");
// LinkedImage and Mesh are the objects IsoHandler moves. Pieces and sprites stay where placed, so
// these carry the draw order.
var images = pieces.Select(p => p.LinkedImage).Concat(sprites.Select(s => s.Mesh));
foreach (var image in images.OrderByDescending(i => Utils.GetDepthInOrthoCam(i, camera)))
{
    Console.WriteLine($"  {image.name}: {Utils.GetDepthInOrthoCam(image, camera):F3}");
}
// Only the clones are found, because Editor.Leaf took the prefab out of the scene. leaves[0] needs
// at least one leaf to exist after the run.
var leaves = Engine.Find<Rigidbody>();
Console.WriteLine($"{leaves.Count} leaves; the first at height {leaves[0].transform.position.y:F2}, falling at {-leaves[0].velocity.y:F2} m/s");

// What the Unity editor would set up; the tests build their scenes with it too.
public static class Editor
{
    public static GameObject Place(string name, Vector3 position)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.position = position;
        return gameObject;
    }

    public static T Add<T>(string name, Vector3 position) where T : Component, new() => Place(name, position).AddComponent<T>();

    // An isometric "Main Camera" and the scene's IsoHandler.
    public static Camera MainCamera()
    {
        var camera = Add<Camera>("Main Camera", new(10, 10, -10));
        // From (10, 10, -10) these angles turn forward to about (-0.577, -0.577, 0.577), toward
        // the origin, which then lies at depth 17.32.
        camera.transform.rotation = Quaternion.Euler(new(35.264f, -45, 0));
        Add<IsoHandler>("IsoHandler", new());
        return camera;
    }

    public static IsoPiece Piece(string name, Vector3 position)
    {
        var piece = Add<IsoPiece>(name, position);
        // The layer and the BoxCollider make the piece something the handler's raycast can hit.
        // That raycast sees only iso_piece.
        piece.gameObject.layer = LayerMask.NameToLayer("iso_piece");
        piece.gameObject.AddComponent<BoxCollider>();
        piece.LinkedImage = Place(name + " image", position);
        return piece;
    }

    public static IsoSprite Sprite(string name, Vector3 position)
    {
        var sprite = Add<IsoSprite>(name, position);
        sprite.Mesh = Place(name + " mesh", position);
        return sprite;
    }

    // A prefab: kept out of the scene, only its copies are updated and simulated.
    public static LeafPhysics Leaf()
    {
        var leaf = Add<LeafPhysics>("Leaf", new());
        leaf.gameObject.AddComponent<Rigidbody>();
        // The GameObject constructor added it to the scene. Once removed, it gets no Start, no
        // Update and no physics step.
        Engine.Scene.Remove(leaf.gameObject);
        return leaf;
    }
}

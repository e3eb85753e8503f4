/*
 * Checks the isometric and leaf scripts through the stub engine: each test builds a scene with
 * Editor, advances it with Engine.Frame in steps of 0.02 s, and reads back depths, screen places
 * and counts. MainCamera sits at (10, 10, -10) looking along (-1, -1, 1), so (2, 2, -2), the
 * origin and (-2, -2, 2) lie one behind another on its axis. Engine.Scene and Physics.gravity are
 * static, so the constructor clears and resets them before every test.
 */
using UnityEngine;
using Xunit;

// The scene is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobsTests
{
    private readonly Camera camera;

    public JobsTests()
    {
        Engine.Scene.Clear();
        Physics.gravity = new(0, -9.81f, 0);
        camera = Editor.MainCamera();
    }

    private float Depth(GameObject gameObject) => Utils.GetDepthInOrthoCam(gameObject, camera);

    private static void Frames(int count)
    {
        for (var i = 0; i < count; i++)
        {
            Engine.Frame(0.02f);
        }
    }

    [Fact]
    public void SpritesBehindAPieceAreDrawnJustBehindItTheOthersInFront()
    {
        var piece = Editor.Piece("piece", new(0, 0, 0));
        var behind = Editor.Sprite("behind", new(-1, -1, 1));
        var farther = Editor.Sprite("farther behind", new(-2, -2, 2));
        var front = Editor.Sprite("front", new(2, 2, -2));
        Editor.Add<BoxCollider>("not a piece", new(3, 3, -3));
        Frames(1);

        // The sprite one step behind the piece along the axis must be drawn 0.001 behind its image
        // and the one two steps behind 0.002; the Default-layer box between the front sprite and
        // the camera must not count as a piece.
        Assert.Equal(0.001, Depth(behind.Mesh) - Depth(piece.LinkedImage), 0.0002);
        Assert.Equal(0.002, Depth(farther.Mesh) - Depth(piece.LinkedImage), 0.0002);
        Assert.True(Depth(front.Mesh) < Depth(piece.LinkedImage));
        foreach (var sprite in new[] { behind, front })
        {
            // Only depth may change: each mesh stays at its sprite's place on screen.
            var place = Utils.GetPosInOrthoCam(sprite.gameObject, camera);
            var drawn = Utils.GetPosInOrthoCam(sprite.Mesh, camera);
            Assert.Equal(place.x, drawn.x, 0.01);
            Assert.Equal(place.y, drawn.y, 0.01);
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PiecesAreDrawnFarToNearOrAtTheirManualDepth(bool manual)
    {
        var near = Editor.Piece("near", new(-3, 0, 0));
        var far = Editor.Piece("far", new(0, 0, 0));
        near.ManualDepth = manual;
        near.Depth = 100;
        Frames(1);
        // Moving near from x = -3 to x = 3 takes it from 1.73 behind far to 1.73 in front of it;
        // only without ManualDepth must its image follow.
        near.transform.position = new(3, 0, 0);
        Frames(1);

        Assert.Equal(manual, Depth(near.LinkedImage) > Depth(far.LinkedImage));
    }

    [Fact]
    public void DestroyedSpritesLeaveTheHandler()
    {
        var piece = Editor.Piece("piece", new(0, 0, 0));
        var sprite = Editor.Sprite("sprite", new(2, 2, -2));
        Frames(1);
        Object.Destroy(sprite.gameObject);
        // Once the sprite is destroyed, nothing may move its mesh back.
        sprite.Mesh.transform.position = new();
        Frames(1);

        Assert.Equal(0, sprite.Mesh.transform.position.magnitude);
        Object.Destroy(GameObject.Find("IsoHandler"));
        Object.Destroy(piece.gameObject);
    }

    [Fact]
    public void StartSetsTheMainCameraToOrthographicSorting()
    {
        Frames(1);

        Assert.Equal(TransparencySortMode.Orthographic, camera.transparencySortMode);
    }

    [Fact]
    public void UtilsGivesDepthAndPlaceOnTheCameraAxes()
    {
        var axes = camera.transform;
        var point = Editor.Place("point", axes.position + axes.right * 1 + axes.up * 2 + axes.forward * 3);

        var place = Utils.GetPosInOrthoCam(point, camera);
        Assert.Equal(3, Depth(point), 0.001);
        Assert.Equal(1, place.x, 0.001);
        Assert.Equal(2, place.y, 0.001);
    }

    [Fact]
    public void LeafFallsFarSlowerThanFreeFall()
    {
        var leaf = Editor.Add<LeafPhysics>("leaf", new(0, 10, 0));
        var body = leaf.gameObject.AddComponent<Rigidbody>();
        // Free fall for 2 s would reach 19.62 m/s and drop 19.62 m; the leaf must stay under 2 of
        // each.
        Frames(100);

        Assert.InRange(-body.velocity.y, 0, 2);
        Assert.InRange(leaf.transform.position.y, 8, 10);
    }

    [Fact]
    public void SpawnerMakesRateLeavesASecondWithinRadiusAndTilt()
    {
        // Gravity is off, so every leaf is expected at exactly the spawner's height.
        Physics.gravity = new();
        var spawner = Editor.Add<LeafSpawner>("spawner", new(1, 10, 1));
        spawner.Leaf = Editor.Leaf();
        Frames(51); // just over 1 s: the fifth falls due at 1 s

        var leaves = Engine.Find<LeafPhysics>();
        Assert.Equal(5, leaves.Count);
        foreach (var leaf in leaves)
        {
            var offset = leaf.transform.position - spawner.transform.position;
            Assert.Equal(0, offset.y);
            Assert.InRange(offset.magnitude, 0, spawner.Radius);
            Assert.True(leaf.transform.up.y >= 0.953f); // cos²(12.5°)
        }
        // The prefab is kept out of the scene, so it must stay at the origin.
        Assert.Equal(0, spawner.Leaf.transform.position.magnitude);
        // Lowering MaxLeaves after leaves exist must bring the count down to 2.
        spawner.MaxLeaves = 2;
        Frames(20);
        Assert.Equal(2, Engine.Find<LeafPhysics>().Count);
    }
}

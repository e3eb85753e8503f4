/*
 * Orders iso sprites and pieces for drawing each frame by moving them along the camera's view
 * axis. Sprites and pieces register through the Add and Remove methods. LateUpdate measures their
 * camera depths and raycasts from each sprite toward the camera to find a piece in front of it,
 * filing the sprite under that piece or in frontSort. Pieces are then placed farthest first, each
 * right after the sprites behind it, and the unobstructed sprites are placed last, nearest the
 * camera.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class IsoHandler : MonoBehaviour
{
    private Camera mainCamera;

    private float nextDepth;

    private HashSet<IsoSprite> sprites = new();
    private List<IsoSprite> spriteList = new();
    private List<IsoPiece> pieceList = new();
    private List<IsoSprite> frontSort = new();

    public void AddIsoSprite(IsoSprite sprite)
    {
        if (sprites.Add(sprite))
        {
            spriteList.Add(sprite);
        }
    }

    public void RemoveIsoSprite(IsoSprite sprite)
    {
        if (sprites.Remove(sprite))
        {
            spriteList.Remove(sprite);
        }
    }

    public void AddIsoPiece(IsoPiece piece)
    {
        if (!pieceList.Contains(piece))
        {
            pieceList.Add(piece);
        }
    }

    public void RemoveIsoPiece(IsoPiece piece)
    {
        pieceList.Remove(piece);
    }

    void Start()
    {
        mainCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
        mainCamera.transparencySortMode = TransparencySortMode.Orthographic;
    }

    /// <summary>
    /// Sorts by CameraDepth from largest to smallest, so the farthest comes first: for a=5 and b=2
    /// the delta is -3, so it returns -1 and a stays first.
    /// </summary>
    private int SpriteSort(IsoSprite a, IsoSprite b)
    {
        var delta = b.CameraDepth - a.CameraDepth;
        if (delta > 0)
        {
            return 1;
        }
        else if (delta < 0)
        {
            return -1;
        }
        else
        {
            return 0;
        }
    }

    private int PieceSort(IsoPiece a, IsoPiece b)
    {
        var delta = b.CameraDepth - a.CameraDepth;
        if (delta > 0)
        {
            return 1;
        }
        else if (delta < 0)
        {
            return -1;
        }
        else
        {
            return 0;
        }
    }

    void LateUpdate()
    {
        frontSort.Clear();

        for (int i = 0; i < pieceList.Count; i++)
        {
            pieceList[i].Behind.Clear();
            pieceList[i].CameraDepth = pieceList[i].ManualDepth ? pieceList[i].Depth : Utils.GetDepthInOrthoCam(pieceList[i].gameObject, mainCamera);
        }
        for (int i = 0; i < spriteList.Count; i++)
        {
            spriteList[i].CameraDepth = Utils.GetDepthInOrthoCam(spriteList[i].gameObject, mainCamera);
        }
        spriteList.Sort(SpriteSort);

        var pieceMask = LayerMask.GetMask("iso_piece");
        for (int i = 0; i < spriteList.Count; i++)
        {
            var sprite = spriteList[i];
            // Casts from the sprite toward the camera, no farther than the sprite's own depth, so
            // only a piece between the sprite and the camera counts; because sprites were sorted
            // first, each Behind list fills farthest first.
            if (Physics.Raycast(new Ray(sprite.transform.position, -mainCamera.transform.forward), out var hit, sprite.CameraDepth, pieceMask))
            {
                var piece = hit.collider.GetComponentInParent<IsoPiece>();
                piece.Behind.Add(sprite);
            }
            else
            {
                frontSort.Add(sprite);
            }
        }

        pieceList.Sort(PieceSort);
        // Placement starts deep at 990 and comes 0.001 nearer for each object, so objects placed
        // earlier draw behind later ones; the third object lands at 989.998.
        nextDepth = 990;
        for (int i = 0; i < pieceList.Count; i++)
        {
            var piece = pieceList[i];
            for (int j = 0; j < piece.Behind.Count; j++)
            {
                SortObject(piece.Behind[j].gameObject, piece.Behind[j].Mesh);
            }
            SortObject(piece.LinkedImage, piece.LinkedImage);
        }

        for (int i = 0; i < frontSort.Count; i++)
        {
            SortObject(frontSort[i].gameObject, frontSort[i].Mesh);
        }
    }

    void SortObject(GameObject getPos, GameObject setPos)
    {
        // Keeps getPos's x and y in the camera plane but moves setPos to the current sort depth,
        // so in an orthographic view it stays put on screen.
        var orthoPos = Utils.GetPosInOrthoCam(getPos, mainCamera);
        var mainTransform = mainCamera.transform;
        var sortedPos = mainTransform.position
            + mainTransform.right * orthoPos.x
            + mainTransform.up * orthoPos.y
            + mainTransform.forward * nextDepth;
        setPos.transform.position = sortedPos;
        nextDepth -= 0.001f;
    }
}

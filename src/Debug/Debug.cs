using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace FireSpreads;

/// <summary>
/// Helpers for checking fire placement by eye: a wireframe of a bounds volume and a PNG dump of a
/// sprite's texture.
/// </summary>
public class Debug
{
    /// <summary>
    /// Adds a new child object on every call and never removes it, so repeated calls stack up line
    /// renderers under go.
    /// </summary>
    public static void DrawWireframeCube(GameObject go, Bounds cubeBounds, Quaternion rotation, string name)
    {
        GameObject lrContainer = new GameObject("DebugLineRenderer" + name);
        lrContainer.transform.parent = go.transform;
        Color cubeColor = Color.blue;

        // Set up the LineRenderer
        var cubeLineRenderer = lrContainer.AddComponent<LineRenderer>();
        // An unlit material that draws with the line's vertex colours, so the blue set below shows
        // as it is.
        cubeLineRenderer.material = new Material(Shader.Find("Sprites/Default"));
        cubeLineRenderer.startColor = cubeLineRenderer.endColor = cubeColor;
        cubeLineRenderer.startWidth = cubeLineRenderer.endWidth = 0.05f;

        // Define the corners of the cube
        Vector3[] corners = new Vector3[8];
        Vector3 centerOffset = cubeBounds.center;
        Vector3 extents = cubeBounds.extents;
        // Corners are built around the origin so the rotation turns them about the bounds centre,
        // not about the world origin.
        corners[0] = new Vector3(extents.x, extents.y, extents.z);
        corners[1] = new Vector3(-extents.x, extents.y, extents.z);
        corners[2] = new Vector3(-extents.x, -extents.y, extents.z);
        corners[3] = new Vector3(extents.x, -extents.y, extents.z);
        corners[4] = new Vector3(extents.x, extents.y, -extents.z);
        corners[5] = new Vector3(-extents.x, extents.y, -extents.z);
        corners[6] = new Vector3(-extents.x, -extents.y, -extents.z);
        corners[7] = new Vector3(extents.x, -extents.y, -extents.z);

        for (int i = 0; i < corners.Length; i++)
        {
            corners[i] = rotation * corners[i] + centerOffset;
        }

        // Set the LineRenderer's positions to a path through the cube's corners along all twelve edges
        int[] path = { 0, 1, 2, 3, 0, 4, 5, 6, 7, 4, 5, 1, 2, 6, 7, 3 };
        cubeLineRenderer.positionCount = path.Length;
        cubeLineRenderer.SetPositions(path.Select(i => corners[i]).ToArray());
        cubeLineRenderer.loop = true;
    }
    
    /// <summary>
    /// Copies the whole texture and not only the sprite's rect, so a sprite packed in an atlas
    /// saves the full atlas.
    /// </summary>
    public static void SaveSpriteAsImage(Sprite sprite, string filePath)
    {
        // get reference to sprites texture
        var croppedTexture = sprite.texture;

        // create new temporary texture to store data of cropped sprite texture
        var newTexture = new Texture2D(croppedTexture.width, croppedTexture.height);

        // set new texture pixels to those of the sprites texture
        newTexture.SetPixels(croppedTexture.GetPixels());

        // apply the pixels to the new texture
        newTexture.Apply();

        // encode the new texture into a PNG byte array and save it to the chosen file path
        var pngBytes = newTexture.EncodeToPNG();
        // Overwrites any existing file at filePath.
        File.WriteAllBytes(filePath, pngBytes);
    }
}

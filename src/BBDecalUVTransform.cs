/*
 * Maps a UV into a sub-rectangle by scaling u by width and v by height, then offsetting by x and
 * y; the defaults (0, 0, 1, 1) leave a UV unchanged, and for example x = 0.5, width = 0.5 sends u
 * = 1 to 1.0 and u = 0 to 0.5.
 */
using UnityEngine;

[System.Serializable]
public class BBDecalUVTransform
{
    public float x;
    public float y;
    public float width = 1.0f;
    public float height = 1.0f;

    public Vector2 TransformUV(Vector2 uv)
    {
        return new Vector2(uv.x * width + x, uv.y * height + y);
    }
}

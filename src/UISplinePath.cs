/*
 * Draws a dashed path as a RawImage. A subclass supplies curve points in local space, which are
 * sampled into marks and turned into quads. OnFillVBO walks a 500-step curve, places a mark each
 * time the accumulated length reaches dotLength, and emits one quad for each pair of consecutive
 * marks, so dots and gaps alternate. steps records how many marks were placed after the first, and
 * maxSteps caps how many marks are drawn, with a negative value meaning no limit. Show tweens
 * maxSteps from 0 to steps to reveal the path.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[ExecuteInEditMode]
public class UISplinePath : RawImage
{
    public int steps;

    [SerializeField]
    private int _maxSteps;

    public RectTransform startWidget;
    public RectTransform endWidget;
    public float dotWidth = 25;
    public float dotLength = 50;

    /// <summary>
    /// The setter only forces a redraw when the value actually changes.
    /// </summary>
    public int maxSteps
    {
        get { return _maxSteps; }
        set
        {
            int prev = _maxSteps;
            _maxSteps = value;
            if (prev != _maxSteps)
            {
                this.SetAllDirty();
            }
        }
    }

    protected override void OnFillVBO(List<UIVertex> vbo)
    {
        Vector2 ratio = Vector2.one;
        // We'll calculate the points
        Vector3[] points = GetPoints(500);
        if (points == null || points.Length == 0)
        {
            return;
        }
        // We'll calculate where the dots lie
        float length;
        float[] lengths = bbPolyLineUtility.Lengths(out length, points);
        
        List<Vector3> centerPoints = new List<Vector3>();
        centerPoints.Add(points[0]);
        float dist = 0;
        steps = 0;
        for (int i = 0; i < lengths.Length; i++)
        {
            dist += lengths[i];
            // With dotLength 50 and segments of 30, the running total reaches 60 after the second
            // segment, so that segment's end point becomes a mark and 10 carries over.
            if(dist >= dotLength && i + 1 < points.Length)
            {
                dist -= dotLength;
                centerPoints.Add(points[i + 1]);
                steps++;
            }
        }

        Vector3 direction;
        Vector3 center;
        Vector3 normal;
        float halfWidth = dotWidth * 0.5f;
        float halfLength = dotLength * 0.5f;
        float tempX;

        int pointsRendered = 0;
        
        Color vertColor = color;

        // Stepping by two pairs marks 0 and 1 into a dot, leaves 1 to 2 as a gap, and pairs marks
        // 2 and 3 into the next dot.
        for (int i = 1; i < centerPoints.Count; i += 2)
        {
            // Each dot counts two marks, so maxSteps 0 draws nothing and maxSteps 3 draws two
            // dots, because the check passes at 0 and 2 and stops at 4.
            if (_maxSteps >= 0 && pointsRendered >= _maxSteps)
            {
                break;
            }
            pointsRendered += 2;
            center = (centerPoints[i] + centerPoints[i - 1]) * 0.5f;
            direction = centerPoints[i] - centerPoints[i - 1];
            direction.Normalize();
            // The normal is the direction rotated a quarter turn clockwise in the xy plane, which
            // gives the dot its width.
            normal = direction;
            tempX = normal.x;
            normal.x = normal.y;
            normal.y = -tempX;

            UIVertex v = UIVertex.simpleVert;
            // ratio is one, so the scale keeps x and y and drops z.
            v.position = Vector2.Scale(ratio, center - direction * halfLength - normal * halfWidth);
            v.uv0 = Vector3.zero;
            v.color = vertColor;
            
            vbo.Add(v);

            v.position = Vector2.Scale(ratio, center - direction * halfLength + normal * halfWidth);
            // The four corners take uv (0,0), (0,1), (1,1) and (1,0), so the texture spans each
            // dot.
            v.uv0 = Vector3.up;
            v.color = vertColor;
            vbo.Add(v);

            v.position = Vector2.Scale(ratio, center + direction * halfLength + normal * halfWidth);
            v.uv0 = Vector3.one;
            v.color = vertColor;
            vbo.Add(v);

            v.position = Vector2.Scale(ratio, center + direction * halfLength - normal * halfWidth);
            v.uv0 = Vector3.right;
            v.color = vertColor;
            vbo.Add(v);
        }
    }

    // Returns the positions of the curve the path will follow
    // The points will be inside this transform's coordinate system
    protected virtual Vector3[] GetPoints(int steps)
    {
        return null;
    }

    public void Hide() {
        maxSteps = 0;
    }

    public void Show(bool animated, System.Action callback) {
        if(animated) {
            BBJuice.Juice(this.gameObject, delegate(float t) {
                // Takes 0.125 seconds per step, so a path with 40 steps reveals over 5 seconds.
                maxSteps = Mathf.FloorToInt(bbMath.Lerp(0, steps, t));                
            }, 0.125f * steps,BBJuice.Options.Single("path").CallbackEnd(delegate(object o) {
                if (callback != null){
                    callback();
                }
            }));
        } else {
            // A negative cap draws every dot.
            maxSteps = -1;
        }
    }
}

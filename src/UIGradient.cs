/*
 * Tints a UI Graphic's vertices with a linear gradient between two colors along the line from the
 * start point to the end point. The property setters mark the graphic's vertices dirty, so
 * ModifyVertices runs again with the new values. Each vertex's signed distance from a plane
 * through the start point, normal to the line, is divided by the line length to get a fraction.
 * The range type then clamps, repeats or ping-pongs that fraction before it picks the color.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

using UnityEngine.UI;

/// <summary>
    /// Classic linear gradient along a line.
    /// The line is defined by two point positions in the RectTransform
    /// </summary>
    [RequireComponent(typeof(Graphic))]
    public class UIGradient : BaseVertexEffect {

        [SerializeField]
        [ColorUsage(true,true,0f,2f,1f,1f)]
        Color _startColor = Color.white;

        [SerializeField]
        [ColorUsage(true,true,0f,2f,1f,1f)]
        Color _endColor = Color.grey;

        [SerializeField]
        Vector3 _startPoint = new Vector3();

        [SerializeField]
        Vector3 _endPoint = new Vector3();

        [SerializeField] 
        GradientRangeType _type;

        public Color startColor {
            get { return _startColor; }
            set { 
                _startColor = value;
                graphic.SetVerticesDirty();
            }
        }

        public Color endColor {
            get { return _endColor; }
            set { 
                _endColor = value;
                graphic.SetVerticesDirty();
            }
        }

        public Vector3 startPoint {
            get { return _startPoint; }
            set { 
                _startPoint = value;
                graphic.SetVerticesDirty();
            }
        }

        public Vector3 endPoint {
            get { return _endPoint; }
            set { 
                _endPoint = value;
                graphic.SetVerticesDirty();
            }
        }

        public override void ModifyVertices(List<UIVertex> verts) {
            if (!IsActive())
                return;
            
            // Vertices behind the start point get a negative distance, so Clamp maps them to the
            // start color.
            Plane plane = new Plane((_endPoint - _startPoint).normalized, _startPoint);
            // dFrac is 0 at the start point and 1 at
            // the end point; e.g. length 200 and distance 50 give 0.25.
            float lineLength = (_endPoint - _startPoint).magnitude;

            float dFrac;
            float distance; 
            for (int i = 0; i < verts.Count; i++) {
                var vert = verts[i];
                distance = plane.GetDistanceToPoint(vert.position);
                
                // A zero-length line gives fraction 0, which paints every vertex with the start
                // color.
                dFrac = lineLength > 0f ? distance / lineLength : 0f;
                if (_type == GradientRangeType.Clamp) {
                    dFrac = Mathf.Clamp01(dFrac);
                } else if (_type == GradientRangeType.Repeat) {
                    // Repeat wraps 1.25 to 0.25 and PingPong folds 1.25 to 0.75. Any other type
                    // leaves the fraction as is, and Color.Lerp clamps it to 0 to 1.
                    dFrac = Mathf.Repeat(dFrac, 1f);
                } else if (_type == GradientRangeType.PingPong) {
                    dFrac = Mathf.PingPong(dFrac, 1f);
                }

                // Multiplying by the existing vertex color tints the graphic rather than replacing
                // its color.
                vert.color = ((Color)vert.color) * Color.Lerp(_startColor, _endColor, dFrac);
                verts[i] = vert;
            }
        }
    }

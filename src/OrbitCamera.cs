/*
 * Orbits a camera around a pivot point on the terrain. In LateUpdate it reads mouse drags,
 * keyboard axes, the mouse nearing the screen edges, the scroll wheel and two-finger pinches. Each
 * frame updates bearing, declination, orbit distance and the pivot, then TranslateCamera rebuilds
 * the camera's rotation and position from them and lifts the camera above the terrain. Recenter
 * restores the defaults. RelocateOrbit does the reverse of TranslateCamera, moving the pivot in
 * front of where the camera already is.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[AddComponentMenu("BoundinBox Toolkit/Camera/OrbitCamera")]
public class OrbitCamera : MonoBehaviour
{
    /*
     * Inspector
     */

    public float rotateSpeed;
    /// <summary>
    /// This and rotateSpeed are both used as the Slerp fraction on every TranslateCamera call, not
    /// scaled by time; zero or less snaps straight to the target.
    /// </summary>
    public float translateSpeed;

    /**
     *
     * North = 0
     * East = 90
     * South = 180
     * West = -90
     *
     **/
    public float bearingAngle = 0;
    /// <summary>
    /// Read by Recenter and by the change check in TranslateCamera, together with the other two
    /// defaults.
    /// </summary>
    public float bearingDefault;
    public bool bearingEnable = true;
    public float bearingSpeed = 10;
    /// <summary>
    /// When set, bearing is clamped to bearingMin..bearingMax before the ±360 wrap is applied.
    /// </summary>
    public bool bearingLimit;
    public float bearingMin;
    public float bearingMax;

    /**
     *
     * Between 20 and 80
     *
     **/
    public float declinationAngle = 60;
    public float declinationDefault = 60;
    public bool declinationEnable = true;
    public float declinationMax = 80;
    public float declinationMin = 20;
    public float declinationSpeed = 20;

    /**
     *
     * Used to make camera more forgiving on define
     * 0 = Off
     * Above 0 = Height for the camera to maintain above the terrain
     *
     **/
    public float minHeight = 1f;


    /**
     *
     * Orbit position is the point the camera rotates AROUND
     * Its exposed in the inspector for setup convenience
     * And will be overridden once game starts
     *
     **/
    public Vector3 orbitPosition = new Vector3();


    /**
     * Controls how close/far out the camera should be zoomed
     **/
    public float orbitDistanceDefault = 20;
    /// <summary>
    /// Target zoom distance; TranslateCamera places the camera exactly this far from orbitPosition,
    /// and LateUpdate clamps it to orbitDistanceMin..orbitDistanceMax when zoom is enabled.
    /// </summary>
    public float orbitDistance = 20;
    public float orbitDistanceMax = 30;
    public float orbitDistanceMin = 10;
    /// <summary>
    /// Scroll input is multiplied by this and by 10, so a scroll axis of 0.1 with step 5 pulls the
    /// camera 5 units closer.
    /// </summary>
    public float orbitDistanceStep = 5;
    public bool orbitDistanceEnable = true;



    /**
     * Control how when the borders of the screen are hit the camera will pan in that direction
     **/
    public bool panEnable = true;
    public float panBorderWidth = 10; // How big should each screen border be??
    public float panBorderGravity = 3;
    public bool panSmoothing = true;
    public float panSpeed = 50;
    /// <summary>
    /// When true, the edge test runs even while the mouse is outside the window, so a cursor beyond
    /// the left edge still pans left.
    /// </summary>
    public bool panOffScreen;

    /// <summary>
    /// Input is only filtered while this has positive width and height; a zero-sized rectangle lets
    /// single touches through from anywhere.
    /// </summary>
    public Rect activeInputRectangle;


    /**
     * Help shortcuts
     **/
    public string resetKey = string.Empty;
    public string activateKey = "Fire3";
    /// <summary>
    /// Screen distance a pressed drag must exceed before it starts rotating; compared squared, so
    /// 10 means 100 against SqrMagnitude.
    /// </summary>
    public float activateDistance = 10;
    public int activateButton = 1;

    /// <summary>
    /// Invoked on every TranslateCamera call while any angle or the distance differs from its
    /// default, so it fires each frame rather than once per change.
    /// </summary>
    public CameraCallback onChangeCamera;
    public CameraCallback onResetCamera;

    [Serializable]
    public class CameraCallback : UnityEvent
    {
    }


    /// <summary>
    /// Kept between frames, so an axis stays set until the mouse leaves that border band.
    /// </summary>
    private Vector3 panBorder = new Vector3();
    private Vector3 panAxis = new Vector3();
    /// <summary>
    /// Velocity state that SmoothDamp carries between calls.
    /// </summary>
    private float orbitVelocity;

    private Vector3 downPosition;
    /// <summary>
    /// Turns true only after a press has dragged past activateDistance, so a short click does not
    /// rotate the view.
    /// </summary>
    private bool orbitCameraActive;

    /// <summary>
    /// Ids of the two tracked pinch touches; -1 marks an empty slot.
    /// </summary>
    private int down1 = 0;
    private int down2 = 0;
    private Vector3 downPosition1;
    private Vector3 downPosition2;
    /// <summary>
    /// Finger gap and orbit distance captured when both touches are present; -1 means a new
    /// baseline must be captured.
    /// </summary>
    private float downDistance;
    private float downOrbitDistance;


    void Start()
    {
        // Drops the inspector-set pivot onto the terrain before the first frame.
        this.PlaceOnTerrain();
        this.down1 = -1;
        this.down2 = -1;
        this.downDistance = -1;
        this.downOrbitDistance = -1;
    }

    // Update is called once per frame
    void LateUpdate()
    {



        if (UserInput.Touches() == 1)
        {
            // Returning here skips panning, zoom and TranslateCamera for the frame, not just
            // rotation.
            if (!this.activeInputRectangle.Contains(UserInput.Position()) && this.activeInputRectangle.width > 0 && this.activeInputRectangle.height > 0)
            {
                return;
            }

            if (UserInput.Down(this.activateButton))
            {

                // With activateDistance zero or less the flag is not cleared on press, and then
                // any movement at all activates rotation.
                if (this.activateDistance > 0) {
                    this.orbitCameraActive = false;
                }

                this.downPosition = Input.mousePosition;
            }

            if (UserInput.Up(this.activateButton))
            {
                this.orbitCameraActive = false;
            }

            if (UserInput.Stay(this.activateButton))
            {
                if (!this.orbitCameraActive && Vector3.SqrMagnitude(this.downPosition - UserInput.Position()) > this.activateDistance * this.activateDistance)
                {
                    this.orbitCameraActive = true;
                }

                if (this.orbitCameraActive)
                {

                    if (this.declinationEnable)
                    {
                        // Vertical mouse movement tilts the view; the wrap below runs before the
                        // clamp, so only the declination range limits the result.
                        this.declinationAngle += Input.GetAxis("Mouse Y") * this.declinationSpeed;
                        if (this.declinationAngle < -360)
                        {
                            this.declinationAngle += 360;
                        }
                        if (this.declinationAngle > 360)
                        {
                            this.declinationAngle -= 360;
                        }
                        this.declinationAngle = Mathf.Clamp(this.declinationAngle, this.declinationMin, this.declinationMax);
                    }

                    if (this.bearingEnable)
                    {
                        // Subtracted, so moving the mouse right lowers the bearing.
                        this.bearingAngle -= Input.GetAxis("Mouse X") * this.bearingSpeed;
                        if (this.bearingLimit)
                        {
                            this.bearingAngle = Mathf.Clamp(this.bearingAngle, this.bearingMin, this.bearingMax);
                        }
                        if (this.bearingAngle < -360)
                        {
                            this.bearingAngle += 360;
                        }
                        if (this.bearingAngle > 360)
                        {
                            this.bearingAngle -= 360;
                        }
                    }
                }
            }
        }

        if (this.panEnable)
        {
            // Keyboard axes come first; edge panning below only takes over when both are zero.
            this.panAxis.x = Input.GetAxis("Horizontal");
            this.panAxis.z = Input.GetAxis("Vertical");
        }

        if (this.panEnable && this.panBorderWidth > 0)
        {
            Vector3 mousePos = Input.mousePosition;

            if (this.panAxis.x == 0 && this.panAxis.z == 0)
            {
                // Example with panBorderWidth 10: mouse at x 5 and y at Screen.height minus 3
                // gives x -1 and z 1, which Normalize turns into about (-0.71, 0, 0.71).
                if (this.panOffScreen || (mousePos.x >= 0 && mousePos.x <= Screen.width && mousePos.y >= 0 && mousePos.y <= Screen.height))
                {
                    if (mousePos.x <= this.panBorderWidth)
                    {
                        this.panBorder.x = -1;
                    }
                    else if (mousePos.x >= Screen.width - this.panBorderWidth)
                    {
                        this.panBorder.x = 1;
                    }
                    else
                    {
                        if (this.panBorder.x != 0)
                        {
                            this.panBorder.x = 0;
                        }
                    }

                    if (mousePos.y <= this.panBorderWidth)
                    {
                        this.panBorder.z = -1;
                    }
                    else if (mousePos.y >= Screen.height - this.panBorderWidth)
                    {
                        this.panBorder.z = 1;
                    }
                    else
                    {
                        if (this.panBorder.z != 0)
                        {
                            this.panBorder.z = 0;
                        }
                    }
                    this.panBorder.Normalize();

                    this.panAxis = this.panBorder;
                }
            }
        }

        if (this.orbitDistanceEnable)
        {
            if (Input.multiTouchEnabled)
            {
                List<int> downIds = UserInput.GetDownIds();

                // Only touches that began this frame are assigned, filling the first free slot; a
                // third finger is ignored while both slots are taken.
                for (int i = 0; i < downIds.Count; i++) // Only do the ones that appeared this frame
                {
                    if (this.down1 < 0)
                    {
                        this.down1 = downIds[i];
                        this.downPosition1 = UserInput.PositionByID(this.down1);
                    }
                    else if (this.down2 < 0)
                    {
                        this.down2 = downIds[i];
                        this.downPosition2 = UserInput.PositionByID(this.down2);
                    }
                }

                // Check off ones that ended
                if (this.down1 >= 0 && (UserInput.Up(this.down1) || !UserInput.HasTouch(this.down1)))
                {
                    this.down1 = -1;
                    this.downDistance = -1;
                    this.downOrbitDistance = -1;
                }
                if (this.down2 >= 0 && (UserInput.Up(this.down2) || !UserInput.HasTouch(this.down2)))
                {
                    this.down2 = -1;
                    this.downDistance = -1;
                    this.downOrbitDistance = -1;
                }


                if (this.down1 >= 0 && this.down2 >= 0) {
                    if (this.downDistance < 0)
                    {
                        // The start distance uses the positions at the moment both fingers are
                        // down, not the positions captured when each finger went down.
                        this.downDistance = (UserInput.PositionByID(this.down2) - UserInput.PositionByID(this.down1)).magnitude;
                    }
                    if (this.downOrbitDistance < 0)
                    {
                        this.downOrbitDistance = this.orbitDistance;
                    }

                    Vector3 currentPosition1 = UserInput.PositionByID(this.down1);
                    Vector3 currentPosition2 = UserInput.PositionByID(this.down2);

                    float currentSwipeDistance = (currentPosition2 - currentPosition1).magnitude;

                    // Fingers moving together raise the distance, zooming out: a 300 to 200 pixel
                    // gap adds 100 / 20 = 5 units to the starting distance.
                    this.orbitDistance = this.downOrbitDistance + (this.downDistance - currentSwipeDistance) / 20;
                }
            }

            float distance = (this.transform.position - this.orbitPosition).magnitude;

            this.orbitDistance -= Input.GetAxis("Mouse ScrollWheel") * this.orbitDistanceStep * 10;
            // The clamp runs after both pinch and scroll, so either input stays within range.
            this.orbitDistance = Mathf.Clamp(this.orbitDistance, this.orbitDistanceMin, this.orbitDistanceMax);
            if (Mathf.Abs(this.orbitDistance - distance) > 0.001f)
            {
                distance = Mathf.SmoothDamp(distance, this.orbitDistance, ref this.orbitVelocity, 0.3f);
            }
            else
            {
                distance = this.orbitDistance;
            }
        }

        Quaternion cameraYaw;
        Vector3 cameraDpad;

        float panMagnitude = this.panAxis.magnitude;
        if (panMagnitude > 0)
        {
            // Rotates the pan input by the bearing alone, so Vertical moves along the camera's
            // facing across the ground; bearing 90 turns (0,0,1) into (1,0,0).
            cameraYaw = Quaternion.Euler(0, this.bearingAngle, 0);
            cameraDpad = cameraYaw * this.panAxis;

            this.orbitPosition += cameraDpad * (this.panSpeed * Time.deltaTime);

            // Snaps the moved pivot back onto the terrain height.
            this.PlaceOnTerrain();
        }

        this.TranslateCamera();

        // An empty resetKey disables the keyboard reset.
        if (this.resetKey != string.Empty && Input.GetButtonUp(this.resetKey))
        {
            this.Recenter();
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(this.orbitPosition, 0.25f);
    }

    public void PlaceOnTerrain()
    {
        if (Terrain.activeTerrain)
        {
            // Only the height changes; x and z stay where panning put them.
            this.orbitPosition.y = Terrain.activeTerrain.SampleHeight(this.orbitPosition);
        }
    }

    public void Recenter()
    {
        this.bearingAngle = this.bearingDefault;
        this.declinationAngle = this.declinationDefault;
        this.orbitDistance = this.orbitDistanceDefault;
        // The reset event fires before the camera is moved; the TranslateCamera call that follows
        // finds every value equal to its default, so onChangeCamera does not fire.
        if (this.onResetCamera != null)
        {
            this.onResetCamera.Invoke();
        }
        this.TranslateCamera();
    }

    public void RelocateOrbit()
    {
        // Points along the camera's view direction, so the new pivot lies orbitDistance ahead of
        // the camera, where TranslateCamera would have it look.
        Quaternion cameraRotation = Quaternion.Euler(this.declinationAngle, this.bearingAngle, 0);
        Vector3 cameraDirection = cameraRotation * Vector3.forward;
        this.orbitPosition = this.transform.position + (cameraDirection * this.orbitDistance);
        this.PlaceOnTerrain();
    }

    private void TranslateCamera()
    {
        Quaternion cameraRotation = Quaternion.Euler(this.declinationAngle, this.bearingAngle, 0);

        if (this.rotateSpeed <= 0)
        {
            this.transform.rotation = cameraRotation;
        }
        else
        {
            this.transform.rotation = Quaternion.Slerp(this.transform.rotation, cameraRotation, this.rotateSpeed);
        }

        // The camera sits behind the pivot, opposite its view direction; with declination 90 it is
        // straight above.
        Vector3 cameraDirection = cameraRotation * -Vector3.forward;
        Vector3 cameraPosition = this.orbitPosition + (cameraDirection * this.orbitDistance);


        // Runs whenever minHeight is zero or more, so zero still keeps the camera at or above the
        // sampled terrain; only a negative value skips it.
        if (Terrain.activeTerrain && this.minHeight >= 0)
        {
            float terrainHeight = Terrain.activeTerrain.SampleHeight(cameraPosition) + this.minHeight;
            if (cameraPosition.y < terrainHeight)
            {
                cameraPosition.y = terrainHeight;
            }
        }

        if (this.translateSpeed <= 0)
        {
            this.transform.position = cameraPosition;
        }
        else
        {
            this.transform.position = Vector3.Slerp(this.transform.position, cameraPosition, this.translateSpeed);
        }


        if (!Mathf.Approximately(this.bearingAngle, this.bearingDefault) || !Mathf.Approximately(this.declinationAngle, this.declinationDefault) || !Mathf.Approximately(this.orbitDistance, this.orbitDistanceDefault))
        {
            if (this.onChangeCamera != null)
            {
                this.onChangeCamera.Invoke();
            }
        }
    }
}

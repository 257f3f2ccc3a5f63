/*
 * Moves the ball by hand-written integration after a shot and positions the stand between shots.
 * OnGameEvent handles placement toward the Goal, wind, and the TakeShot payload. TakeShot turns
 * that payload into a launch velocity rotated into the goal-facing frame. Update then applies
 * gravity, ground bounces, drag and early wind each frame until the speed drops below a threshold.
 * Gravity, wind and launch velocity are all multiplied by the parent's world scale.
 */
using UnityEngine;

public class TeeStand : MonoBehaviour 
{
    public GameObject Pitch;
    public GameObject Goal;

    public float MinStrength        = 50.0f;
    public float MaxStrength        = 100.0f;
    public float MinPan             = -45.0f;
    public float MaxPan             = 45.0f;
    public float MinTilt            = 20.0f;
    public float MaxTilt            = 60.0f;

    public Vector3 Gravity;
    public float CoeffecientOfRestitution;
    public float CoeffecientOfDrag;
    public float CoeffecientOfWind;
    
    private Vector3 Wind            = Vector3.zero;
    private Vector3 Velocity        = Vector3.zero;
    private bool IsActive           = false;
    private bool _isShotTaken       = false;
    private float _timeSinceShotTaken;
    private float _ballRotation;
    private Quaternion _swipePlaneRotation;
    private Vector3 _worldScaleFactor;

    /// <summary>
    /// Height of the pitch mesh's bounds centre, used as the surface height when the ball is put
    /// back on the ground.
    /// </summary>
    private float GroundPosition 
    {
        get 
        {
            return Pitch.GetComponentInChildren<MeshRenderer>().bounds.center.y;
        }
    }

    /// <summary>
    /// Grounded whenever this object's mesh bounds overlap the pitch mesh bounds, both axis-aligned
    /// boxes.
    /// </summary>
    private bool IsGround 
    {
        get 
        {
            Bounds b = GetComponent<MeshRenderer>().bounds;
            Bounds g = Pitch.GetComponentInChildren<MeshRenderer>().bounds;

            return b.Intersects(g);
        }
    }

    /// <summary>
    /// Set by TakeShot so the first integrated frame takes the bounce branch below.
    /// </summary>
    private bool _firstStep;

    // Use this for initialization
    private void Start () 
    {
        CalteTro.EventSystem.Events.instance.AddListener<CalteTro.EventSystem.GameEvent>(OnGameEvent);
        // The parent's scale is captured once here; later changes to it are not picked up.
        _worldScaleFactor = this.transform.parent.lossyScale;
    }

    private void OnDestroy() 
    {
        CalteTro.EventSystem.Events.instance.RemoveListener<CalteTro.EventSystem.GameEvent>(OnGameEvent);    
    }

    // Update is called once per frame
    private void Update () 
    {
        if (_isShotTaken)
        {
            _timeSinceShotTaken += Time.deltaTime;

            Vector3 newPosition = transform.position;

            // Gravity applies only while airborne and active, and never on the first frame after a
            // shot.
            if (!_firstStep && !IsGround && IsActive)
            {
                Vector3 gravityStep = Gravity * Time.deltaTime;
                gravityStep.Scale(_worldScaleFactor);

                Velocity += gravityStep;
            }
            else
            {
                // A bounce: vertical speed is made upward, the whole velocity is damped by
                // restitution and the ball is put at ground height. On the first frame after a
                // shot this also turns the launch upward and applies one restitution factor to it.
                Velocity.y = Mathf.Abs(Velocity.y);
                Velocity *= CoeffecientOfRestitution;
                newPosition = new Vector3(newPosition.x, GroundPosition, newPosition.z);

                _firstStep = false;
            }

            newPosition += Velocity * Time.deltaTime;

            if (IsActive)
            {
                // Drag is a per-second fraction: drag 0.5 with a 0.02 s frame multiplies velocity
                // by 0.99.
                Velocity *= (1-CoeffecientOfDrag*Time.deltaTime);

                // Wind pushes only during the first 1.5 seconds after the shot.
                if (_timeSinceShotTaken < 1.5)
                {
                    Velocity += Wind * CoeffecientOfWind * Time.deltaTime;
                }

                transform.position = newPosition;

                // The stop threshold is the squared length of the world scale; with scale (1,1,1)
                // the ball stops below a speed of about 1.73.
                if (Velocity.sqrMagnitude < _worldScaleFactor.sqrMagnitude)
                {
                    Velocity = Vector3.zero;
                    IsActive = false;
                }
            }
        }
    }

    private void OnGameEvent (CalteTro.EventSystem.GameEvent e)
    {
        try
        {
            switch (e.EventName)
            {
                case "ShotBegin":
                {
                    Debug.Log("Received game event: " + e.EventName);

                    Velocity = Vector3.zero;
                    // A new shot clears the previous one and re-enables movement, but the ball
                    // stays still until TakeShot sets a velocity.
                    _isShotTaken = false;
                    IsActive = true;                
                }
                break;

                case "TakeShot":
                {
                    Debug.Log("Received game event: " + e.EventName);

                    TakeShot(Utilities.ParseVector3(e.EventParameter));
                }
                break;
            
                case "SetTeeStandPosition":
                {
                    Vector3 p = Utilities.ParseVector3(e.EventParameter);

                    // Height is dropped so the aim toward the Goal starts at ground level, and the
                    // direction is then flattened onto the horizontal plane.
                    p.y = 0;
                    transform.rotation = Quaternion.Euler(Vector3.zero);
                    transform.position = new Vector3(p.x, GroundPosition, p.z);

                    Vector3 goalPosition = Goal.transform.position;
                    Vector3 direction = Vector3.ProjectOnPlane((goalPosition - p).normalized,Vector3.up);
                    // Stored for TakeShot, which rotates every launch into this goal-facing frame.
                    _swipePlaneRotation = Quaternion.FromToRotation(Vector3.forward, direction);

                    // The stand itself faces away from the goal, turned a further 180 degrees
                    // about the vertical axis.
                    transform.rotation = _swipePlaneRotation * Quaternion.Euler(0, 180 ,0);
                }
                break;

                case "SetWind":
                {
                    Debug.Log("Received game event: " + e.EventName);

                    SetWind(Utilities.ParseVector3(e.EventParameter));
                }
                break;

                case "BallStopped":
                {
                    _isShotTaken = false;
                }
                break;
            }
        }
        catch(System.Exception error)
        {
            // A malformed payload is logged here and the event is skipped instead of the exception
            // leaving the listener.
            Debug.LogError("Error parsing game event: " + error.Message);
        }
    }

    public static Vector3 ProjectVectorOnPlane(Vector3 planeNormal, Vector3 vector)
    {
        // Removes the part of vector along planeNormal, exact only for a unit normal. Normal
        // (0,1,0) and vector (1,2,3) give (1,0,3).
        return vector - Vector3.Dot(vector, planeNormal) * planeNormal;
    }

    private void SetWind(Vector3 wind)
    {
        Wind = wind;
        // Wind is scaled like gravity; the logs below show the unscaled input and the squared
        // strength of its horizontal part.
        Wind.Scale(_worldScaleFactor);

        Debug.Log("Wind: " + wind.x + ", " + wind.z);
        Debug.Log("Strength: " + Vector2.SqrMagnitude(new Vector2(wind.x, wind.z)));
    }

    private void TakeShot(Vector3 v)
    {
        Debug.Log("Received TakeShot");

        _isShotTaken = true;
        _timeSinceShotTaken = 0.0f;
        _ballRotation = -UnityEngine.Random.value*8;

        // Pan uses half the pan span, so with the default ±45 a value of 0.5 gives 22.5 degrees;
        // MinPan does not act as an offset.
        float pan = v.x * System.Math.Abs((MaxPan - MinPan))/2;
        // Tilt and strength map 0..1 linearly onto their ranges: with the defaults, 0.5 gives a
        // 40-degree tilt and 1 gives strength 100. Values outside 0..1 are not clamped.
        float tilt = v.y * (MaxTilt - MinTilt) + MinTilt;
        float strength = v.z * (MaxStrength - MinStrength) + MinStrength;

        // In Unity's convention a positive x angle in Euler(tilt, pan, 0) tips the forward vector
        // downward; the first Update's Mathf.Abs on y turns it upward.
        Velocity = _swipePlaneRotation * Quaternion.Euler(tilt, pan, 0) * new Vector3(0.0f, 0, strength);
        Velocity.Scale(_worldScaleFactor);

        _firstStep = true;
        _isShotTaken = true;
        _timeSinceShotTaken = 0.0f;
    }
}

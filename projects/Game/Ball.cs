/*
 * Moves the kicked ball with its own integration rather than the physics engine, in response to
 * game events. SetBallPosition places the ball on the tee and fixes a swipe-plane rotation toward
 * the goal, SetWind and SetSpin store forces, and TakeShot turns a normalized swipe vector into a
 * launch velocity. Update then adds gravity, drag and early wind and spin, reflects and damps
 * velocity on each ground contact, moves the ball, its shadow and its mesh, and raises BallStopped
 * after enough bounces or once a stop request has aged. Forces and velocities are scaled by the
 * parent's world scale.
 */
using UnityEngine;
using System;
using CalteTro.EventSystem;
using LorvoLor;

public class Ball : MonoBehaviour {
    public float MaxRotationSpeed = 8f;
    public float MinRotationSpeed = 8f;
    public float MaxInclination = 8f;
    public float MaxSpin = 1f;
    public float MinSpin = 0f;
    public float MinStrength = 50f;
    public float MaxStrength = 100f;
    public float MinPan = -45f;
    public float MaxPan = 45f;
    public float MinTilt = 20f;
    public float MaxTilt = 60f;
    /// <summary>
    /// Update stops the ball when its count of counted ground contacts reaches this value.
    /// </summary>
    public float MaxBounceCount = 2;
    public int StopDelayOnScore = 2500;
    public float CoeffecientOfRestitution = 0f;
    public float CoeffecientOfDrag = 0f;
    public float CoeffecientOfWind = 0f;
    public float CoeffecientOfSpin = 0f;
    public Vector3 Gravity = new Vector3(0,0,0);

    private Vector3 Wind = Vector3.zero;
    private Vector3 Spin = Vector3.zero;
    private Vector3 Velocity = Vector3.zero;
    private bool IsActive = false;

    private bool _isShotTaken;
    private float _timeSinceShotTaken;
    private float _ballRotationSpeed;
    private float _ballInclination;
    private float _currBallRotationSpeed;
    private float _currBallInclination;
    private Quaternion _swipePlaneRotation;
    private float _trailTime;

    public GameObject BallPosition;
    public GameObject BallMesh;
    public GameObject BallTrail;
    public GameObject FlyShadow;
    public GameObject IdleShadow;
    public GameObject Goal;
    public GameObject Pitch;
    public GameObject TeeStand;
    public GameObject DoubleScoreFX;

    /// <summary>
    /// Parent's lossy scale, applied to gravity, wind, spin and launch velocity.
    /// </summary>
    private Vector3 _worldScaleFactor;
    /// <summary>
    /// Set by TakeShot so that the first Update takes the ground branch once without counting a
    /// bounce.
    /// </summary>
    bool _firstStep = false;
    int _bounceCount = 0;
    bool _stopRequest = false;
    DateTime _stopRequestTime;

    bool _deflectRequest = false;
    Vector3 _deflectVector;

    // Use this for initialization
    void Start()
    {
        Events.instance.AddListener<GameEvent>(OnGameEvent);
        _worldScaleFactor = transform.parent.lossyScale;
        _trailTime = BallTrail.GetComponent<TrailRenderer>().time;
        Texture ballTexture = ResourceManagerUnity.Instance.Load<Texture2D>(TorriTroManagerUnity.Instance.SelectedCompetition, "Game", "ball", "rugbyBall_D", "jpg");
        BallMesh.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", ballTexture);
    }

    void OnDestroy()
    {
        Events.instance.RemoveListener<GameEvent>(OnGameEvent);
    }

    // Update is called once per frame
    void Update()
    {
        if (_isShotTaken)
        {
            _timeSinceShotTaken += Time.deltaTime;
            Vector3 newPosition = BallPosition.transform.position;


            // The first frame after a shot always takes the else branch. TakeShot's Euler pitch
            // tilts the forward vector downward (30 degrees gives y = -0.5 times strength), so
            // negating y there turns the launch upward, scaled by CoeffecientOfRestitution.
            if (!_firstStep && !IsGround && IsActive)
            {
                // Add GammeSettings.gravity * time.deltatime to the velocity for the next update. 
                //   y = y0 + v0y * t + .5 * g *t * t 
                Vector3 gravity = Gravity * Time.deltaTime;
                gravity.Scale(_worldScaleFactor);
                Velocity += gravity;
                _currBallRotationSpeed += _ballRotationSpeed * Time.deltaTime;
            }
            else
            {
                //A bold of ball mesh, 
                Velocity.y = -Velocity.y;
                if (_firstStep)
                {
                    Velocity *= CoeffecientOfRestitution;
                }
                else
                {
                    // Later ground contacts scale velocity by twice the restitution coefficient,
                    // halve the spin rate and count toward MaxBounceCount. For example, 0.3 keeps
                    // 60% of the speed per bounce.
                    Velocity *= CoeffecientOfRestitution  * 2.0f;
                    _ballRotationSpeed /= 2f;
                    _bounceCount++;

                    AudioManager.Instance.Play("Hit");
                }

                // Snaps the ball to ground height so it does not sink into the pitch between
                // frames.
                newPosition = new Vector3(newPosition.x, GroundPosition, newPosition.z);
                _firstStep = false;
            }

            if (_deflectRequest)
            {
                Velocity.Scale(_deflectVector); //scale instead of assigning so Z doesn't get reversed
                _deflectRequest = false;
                // The deflected velocity is applied twice this frame: once here and once below.
                newPosition += Velocity * Time.deltaTime;

                AudioManager.Instance.Play("Deflect");
            }

            newPosition += Velocity * Time.deltaTime;

            if (IsActive)
            {
                // Drag is a per-second fraction: a coefficient of 0.5 at 0.02 s per frame keeps
                // 99% of the velocity.
                Velocity *= (1 - CoeffecientOfDrag * Time.deltaTime);
                if (_timeSinceShotTaken < 1.5)
                {
                    Velocity += Wind * CoeffecientOfWind * Time.deltaTime;
                }
                if (_timeSinceShotTaken < 1.0)
                {
                    Velocity += Spin * CoeffecientOfSpin * Time.deltaTime;
                }

                BallPosition.transform.position = newPosition;
                FlyShadow.transform.position = new Vector3(newPosition.x, FlyShadow.transform.position.y, newPosition.z);
                // The shadow shrinks with height as 0.04 divided by max(y/10, 0.1): 0.4 at y of 1
                // or less, and 0.02 at y of 20.
                FlyShadow.transform.localScale = Vector3.one * 0.04f * 1/Math.Max((newPosition.y/10f), 0.1f) ;
                BallMesh.transform.rotation = Quaternion.Euler(-_currBallRotationSpeed, 0, 90.0f - _currBallInclination);
             
                // With the defaults, the ball stops 2500 ms after StopBall or on its second
                // counted bounce.
                if ((_stopRequest && (DateTime.Now - _stopRequestTime).TotalMilliseconds > StopDelayOnScore) || _bounceCount >= MaxBounceCount)
                {
                    Velocity = Vector3.zero;
                    IsActive = false;
                    Events.instance.Raise(new GameEvent("BallStopped"));
                }
            }
        }
    }

    private void OnGameEvent(GameEvent e)
    {
        // Any failure while parsing an event parameter is logged rather than passed back to the
        // event system.
        try
        {
            switch (e.EventName)
            {
                case "StopBall":
                    _stopRequestTime = DateTime.Now;
                    _stopRequest = true;
                    _deflectRequest = false;
                    break;
                case "ShotBegin":
                case "SessionResultBegin":
                case "PanningBegin":
                    Debug.Log("Received game event: " + e.EventName);
                    Velocity = Vector3.zero;
                    Spin = Vector3.zero;
                    _stopRequest = false;
                    _isShotTaken = false;
                    _deflectRequest = false;
                    IsActive = true;
                    break;
                case "TakeShot":
                    Debug.Log("Received game event: " + e.EventName);
                    TakeShot(Utilities.ParseVector3(e.EventParameter));
                    break;
                case "SetSpin":
                    float spin = float.Parse(e.EventParameter);
                    // Maps the 0..1 parameter into MinSpin..MaxSpin; with the defaults, 0.5 stays
                    // 0.5 and is applied as a negative x spin.
                    float scaledSpin = spin * (MaxSpin - MinSpin) + MinSpin;
                    SetSpin(new Vector3(-scaledSpin, 0, 0));
                    break;
                case "DeflectBall":
                    _deflectVector = Utilities.ParseVector3(e.EventParameter);
                    _deflectRequest = true;
                    break;
                case "SetBallPosition":
                    {
                        _isShotTaken = false;
                        Vector3 position = Utilities.ParseVector3(e.EventParameter);
                        BallPosition.transform.localPosition = Vector3.zero;
                        BallPosition.transform.localRotation = Quaternion.Euler(0, 0, 0);
                        BallMesh.transform.rotation = Quaternion.Euler(0, 0, 90.0f);
                        transform.position = new Vector3(position.x, GroundPosition, position.z);
                        FlyShadow.transform.position = IdleShadow.transform.position;
                        FlyShadow.SetActive(false);
                        IdleShadow.SetActive(true);

                        Vector3 goalPos = Goal.transform.position;
                        // The horizontal direction to the goal defines the swipe plane, which
                        // later rotates launch velocity and spin.
                        Vector3 fwdDir = Vector3.ProjectOnPlane((goalPos - position).normalized, Vector3.up);
                        _swipePlaneRotation = Quaternion.FromToRotation(Vector3.forward, fwdDir);

                        transform.rotation = _swipePlaneRotation * Quaternion.Euler(0, 0, 90.0f);

                        // A zero trail time hides the trail while the ball jumps; TakeShot
                        // restores the stored time.
                        BallTrail.GetComponent<TrailRenderer>().time = 0f;
                        Events.instance.Raise(new GameEvent("SetTeeStandPosition", e.EventParameter));
                    }
                    break;
                case "SetWind":
                    Debug.Log("Received game event: " + e.EventName);
                    SetWind(Utilities.ParseVector3(e.EventParameter));
                    break;
                case "ShotResultEnd":
                    BallTrail.GetComponent<TrailRenderer>().time = 0f;
                    DoubleScoreFX.SetActive(false);
                    break;
                case "DoubleScorePurchase":
                    DoubleScoreFX.SetActive(true);
                    break;

            }
        }
        catch (Exception x)
        {
            Debug.LogError("Error parsing game event: " + x.Message);
        }
    }

    private void SetWind(Vector3 wind)
    {
        Wind = wind;
        Wind.Scale(_worldScaleFactor);

        Debug.Log("Wind: " + wind.x + ", " + wind.y + ", " + wind.z);
        Debug.Log("Strength: " + Vector2.SqrMagnitude(new Vector2(wind.x, wind.z)));
    }

    private void SetSpin(Vector3 spin)
    {
        // Spin arrives in swipe-plane space and is turned into world space here.
        Spin = _swipePlaneRotation * spin;
        Spin.Scale(_worldScaleFactor);
        // TakeShot resets _currBallInclination to zero, so spin must be set after the shot for the
        // lean to show.
        _currBallInclination = _ballInclination * spin.x;
    }

    private void TakeShot(Vector3 v)
    {
        Debug.Log("Received TakeShot");
        _timeSinceShotTaken = 0;
        _ballInclination = UnityEngine.Random.value * MaxInclination;
        _currBallInclination = 0;
        // Revolutions per second between the minimum and maximum, converted to degrees: with the
        // defaults, 8 * 360 = 2880 degrees per second.
        _ballRotationSpeed = (MinRotationSpeed + UnityEngine.Random.value * (MaxRotationSpeed - MinRotationSpeed))*360f;
        _currBallRotationSpeed = 0;
        // v.x, v.y and v.z act as pan, tilt and strength fractions. With the defaults, pan is 45 *
        // v.x degrees, tilt is 20 + 40 * v.y (0.5 gives 40), and strength is 50 + 50 * v.z.
        float pan = v.x*Math.Abs(MaxPan - MinPan)/2.0f;
        float tilt = v.y*(MaxTilt - MinTilt) + MinTilt;
        float strength = v.z * ( MaxStrength - MinStrength) + MinStrength;
        // Pitches by tilt and yaws by pan in swipe-plane space, then rotates toward the goal.
        Velocity = _swipePlaneRotation * (Quaternion.Euler(tilt, pan, 0) * new Vector3(0, 0, strength));
        Velocity.Scale(_worldScaleFactor);

        FlyShadow.SetActive(true);
        IdleShadow.SetActive(false);

        _firstStep = true;
        _isShotTaken = true;
        _timeSinceShotTaken = 0.0f;
        _bounceCount = 0;

        BallTrail.GetComponent<TrailRenderer>().time = _trailTime;
        Events.instance.Raise(new GameEvent("ShotStarted"));

    }

    float GroundPosition
    {
        get
        {
            // In flight, the ground is the pitch centre plus half the ball height; on the tee, a
            // third of the tee stand height is added.
            if (_isShotTaken)
            {
                Bounds sbb = BallPosition.GetComponentInChildren<MeshRenderer>().bounds;
                Bounds pbb = Pitch.GetComponentInChildren<MeshRenderer>().bounds;
                Vector3 pc = pbb.center;
                return pc.y + sbb.size.y / 2.0f;
            }
            else
            {
                Bounds sbb = BallPosition.GetComponentInChildren<MeshRenderer>().bounds;
                Bounds pbb = Pitch.GetComponentInChildren<MeshRenderer>().bounds;
                Bounds tbb = TeeStand.GetComponent<MeshRenderer>().bounds;

                Vector3 pc = pbb.center;
                return pc.y + sbb.size.y / 2.0f + tbb.size.y / 3.0f;
            }
        }
    }

    bool IsGround
    {
        get
        {
            Bounds sbb = BallPosition.GetComponentInChildren<MeshRenderer>().bounds;
            Bounds pbb = Pitch.GetComponentInChildren<MeshRenderer>().bounds;

            pbb.Expand(new Vector3(float.MaxValue, 0, float.MaxValue)); //The bounding volume has height somewhere in the pitch area if the collider is left, right, front or back of the pitch..
            // The ball also counts as grounded when it lies wholly below the pitch bounds.
            return sbb.Intersects(pbb) || sbb.max.y < pbb.min.y;
        }
    }
}

/*
 * Turns one touch or mouse press into shot parameters and broadcasts them as game events. Update
 * reads the first touch, or the left mouse button when there are no touches, and routes each frame
 * to a phase handler. Those handlers drive a two-level state machine: holding builds _hold over
 * time, swiping measures direction and speed, and tweaking emits spin. SwipeOn and SwipeOff events
 * switch tracking on and off. Every touch end resets all measured values through StartTracking
 * before the next gesture.
 */
using UnityEngine;
using System;

public class SwipeEx : MonoBehaviour
{
    /// <summary>
    /// Disabled ignores input, Enabled waits for a new press, and Tracking means a gesture is under
    /// way, with TrackingPhases saying which stage it is in.
    /// </summary>
    public enum    SwipePhases      { Disabled,     Enabled,      Tracking                                    };      
    public enum    TrackingPhases   { Disabled,     HoldTracking, SwipeTracking,    TweakTracking,              };
    /// <summary>
    /// Chooses the order in which hold and speed are written into the TakeShot payload; direction
    /// always comes first.
    /// </summary>
    public enum    SwipeMode        { HoldForStrenth,  HoldForTilt};  

    public SwipeMode SwipeType   = SwipeMode.HoldForTilt;

    public float   Direction         { get { return _direction;       } }
    public float   Hold              { get { return _hold;            } }
    public float   Tweak             { get { return _tweak;           } }
    public float   Speed             { get { return _speed;           } }

    public TrackingPhases  TrackingState { get { return _trackingPhase; } }
    public SwipePhases     SwipeState    { get { return _swipePhase;    } }

    // tracking
    protected   Vector2       _startPos           = new Vector2(0, 0);
    protected   Vector2       _lastPos            = new Vector2(0, 0);
    /// <summary>
    /// Minimum distance, in screen pixels as HasDelta measures it, for two positions to count as
    /// movement.
    /// </summary>
    public float       TrackingThreshold    = 2;
    /// <summary>
    /// These millisecond values are copied into the TimeSpan fields only by Reset, so an Inspector
    /// change takes effect at the next reset, not mid-gesture.
    /// </summary>
    public int         HoldMsec             = 2000;
    public int         SwipeMsec            = 2000;
    public int         TweakMsec            = 2000;

    protected SwipePhases     _swipePhase          = SwipePhases.Disabled;
    protected TrackingPhases  _trackingPhase       = TrackingPhases.Disabled;
    /// <summary>
    /// Start of the current stage; OnTouchBegin and SetTracking restart it, and each stage compares
    /// wall-clock time against it rather than frame time.
    /// </summary>
    protected DateTime        _startTime;

    protected   float         _direction;
    protected   float         _hold;
    protected   float         _tweak;
    protected   float         _speed;

    protected   TimeSpan      _holdMsec;
    protected   TimeSpan      _swipeMsec;
    protected   TimeSpan      _tweakMsec;

    // Use this for initialization
    protected void Start () 
    {
        // Reset leaves the swipe Disabled, so nothing is tracked until a SwipeOn event or a
        // StartTracking call arrives.
        Reset();

        CalteTro.EventSystem.Events.instance.AddListener<CalteTro.EventSystem.GameEvent>(OnGameEvent);
    }

    private void OnDestroy() 
    {
        CalteTro.EventSystem.Events.instance.RemoveListener<CalteTro.EventSystem.GameEvent>(OnGameEvent);
    }

    protected void Reset()
    {
        Debug.Log("Reset");
        _direction                  = 0;
        _hold                       = 0;
        _tweak                      = 0;
        _speed                      = 0;
        _startTime                  = DateTime.Now;
        _startPos                   = new Vector2(0, 0);
        _swipePhase                 = SwipePhases.Disabled;
        _trackingPhase              = TrackingPhases.Disabled;
        _holdMsec                   = TimeSpan.FromMilliseconds(HoldMsec);
        _swipeMsec                  = TimeSpan.FromMilliseconds(SwipeMsec);
        _tweakMsec                  = TimeSpan.FromMilliseconds(TweakMsec);
    }

    public void StartTracking()
    {
        Debug.Log("StartTracking");
        Reset();
        // Enabled only arms the component; the gesture itself starts at the next press in
        // OnTouchBegin.
        _swipePhase = SwipePhases.Enabled;
    }

    public void StopTracking()
    {
        Debug.Log("StopTracking");
        Reset();
    }

    protected void OnTouchBegin(Vector2 position)
    {
        Debug.Log("OnTouchBegin");

        // A press while Disabled or already Tracking is ignored, so only the first press after
        // arming starts a gesture.
        if (_swipePhase == SwipePhases.Enabled)
        {
            // Only the previous position is recorded here; _startPos stays at the zero vector from
            // Reset until SetTracking stores where the swipe stage begins.
            _lastPos                        = position;
            _startTime                      = DateTime.Now;
            _swipePhase                     = SwipePhases.Tracking;
            _trackingPhase                  = TrackingPhases.HoldTracking;
        }
    }

    protected static float ComputeTweak(Vector2 startPoint, Vector2 endPoint)
    {
        // Returns the negative of ComputeDirection for the same points, so the spin sign runs
        // opposite to the aim sign.
        return - Mathf.Sin(Mathf.Atan2(endPoint.x - startPoint.x, endPoint.y - startPoint.y));
    }
    
    protected static float ComputeDirection(Vector2 startPoint, Vector2 endPoint)
    {
        // Atan2 takes the horizontal offset first, giving the angle from straight up, and its sine
        // lies in -1..1. From (0,0) to (100,100), Atan2 gives π/4 and the sine is about 0.707; a
        // straight upward swipe gives 0 and a straight rightward one gives 1.
        return Mathf.Sin(Mathf.Atan2(endPoint.x - startPoint.x, endPoint.y - startPoint.y)); 
    }

    protected static float ComputeSpeed(Vector2 startPoint, Vector2 endPoint, float distance)
    {
        // Upward distance as a fraction of distance, which the caller passes as Screen.height.
        // Start y 100, end y 400, height 1200: 300/1200 = 0.25. Any downward swipe gives 0.
        return endPoint.y < startPoint.y ? 0.0f : (endPoint.y - startPoint.y) / distance;
    }

    protected void OnTouchMoved(Vector2 position)
    {
        Debug.Log("OnTouchMoved");

        switch (_swipePhase)
        {
            case SwipePhases.Tracking:
            {
                switch (_trackingPhase)
                {
                    // Moving during the hold stage ends it at once, keeping whatever _hold the
                    // stationary frames had reached.
                    case TrackingPhases.HoldTracking:
                    {
                        SetTracking(position, TrackingPhases.SwipeTracking);
                    }
                    break;

                    case TrackingPhases.SwipeTracking:
                    {
                        // Direction and speed are measured from where the swipe stage began, and
                        // only once the finger is at least TrackingThreshold away, so small jitter
                        // keeps the earlier values.
                        if (HasDelta(_startPos, position))
                        {
                            _direction = ComputeDirection(_startPos, position);
                            _speed  = ComputeSpeed(_startPos, position, Screen.height);
                        }

                        // The shot fires on the first Moved frame after _swipeMsec has passed in
                        // this stage, using the last measured direction and speed; a finger that
                        // stops moving delays it, since Stationary frames are not handled here.
                        if ((DateTime.Now - _startTime) >= _swipeMsec)
                        {
                            switch (SwipeType)
                            {
                                case SwipeMode.HoldForTilt:
                                    // The three numbers are joined with single spaces into one
                                    // string; with HoldForTilt the order is direction, hold,
                                    // speed.
                                    CalteTro.EventSystem.Events.instance.Raise(new CalteTro.EventSystem.GameEvent("TakeShot", _direction + " " + _hold + " " + _speed));
                                break;

                                case SwipeMode.HoldForStrenth:
                                    CalteTro.EventSystem.Events.instance.Raise(new CalteTro.EventSystem.GameEvent("TakeShot", _direction + " " + _speed + " " + _hold));
                                break;
                            }

                            // Restarting the stage moves _startPos and _startTime, so TakeShot is
                            // raised once per gesture and tweak timing counts from the shot.
                            SetTracking(position, TrackingPhases.TweakTracking);
                        }
                    }
                    break;

                    case TrackingPhases.TweakTracking:
                    {
                        // Movement is checked against the previous frame's position, but the tweak
                        // is measured from where the tweak stage began; a frame without enough
                        // movement sets tweak to 0.
                        if (HasDelta(_lastPos, position))
                        {
                            _tweak = ComputeTweak(_startPos, position);
                        }
                        else
                        {
                            _tweak = 0;
                        }                        

                        // Each time _tweakMsec passes, the current tweak is sent as SetSpin and
                        // the stage restarts here, so spin can be sent repeatedly until the touch
                        // ends.
                        if ((DateTime.Now - _startTime) >= _tweakMsec)
                        {
                            CalteTro.EventSystem.Events.instance.Raise(new CalteTro.EventSystem.GameEvent("SetSpin", _tweak + string.Empty));
                            SetTracking(position, TrackingPhases.TweakTracking);
                        }
                    }
                    break;
                }
            }
            break;
        }
    }

    /// <summary>
    /// Shared step for every stage change: the position becomes the new origin for measurements and
    /// the stage clock restarts.
    /// </summary>
    protected void SetTracking(Vector2 position, TrackingPhases phase)
    {
        Debug.Log("SetTracking");

        _startPos                       = position;
        _startTime                      = DateTime.Now;
        _trackingPhase                  = phase;
    }

    protected void OnTouchStationary(Vector2 position)
    {
        Debug.Log("OnTouchStationary");

        switch (_swipePhase)
        {
            case SwipePhases.Tracking:
            {
                switch (_trackingPhase)
                {
                    case TrackingPhases.HoldTracking:
                    {
                        // Only the hold stage reacts to a resting finger; Stationary frames in the
                        // swipe and tweak stages do nothing.
                        TimeSpan d = (DateTime.Now - _startTime);
                        // With HoldMsec 2000, a 1500 ms hold gives _hold 0.75; past 2000 ms _hold
                        // is pinned at 1 and the swipe stage starts without any movement.
                        if (d > _holdMsec)
                        {
                            _hold = 1;
                            SetTracking(position, TrackingPhases.SwipeTracking);
                        }
                        else
                        {
                            _hold = ComputeStrength(d, _holdMsec);
                        }
                    }
                    break;
                }
            }
            break;
        }
    }

    public static float ComputeStrength(TimeSpan elapsedTime, TimeSpan maxTime)
    {
        // Ratio of elapsed to maximum time, capped at 1: 500 ms against 2000 ms gives 0.25. A zero
        // maxTime yields 1 for any non-negative elapsed time instead of dividing by zero.
        return elapsedTime.TotalMilliseconds >= maxTime.TotalMilliseconds ? 1 : (float)(elapsedTime.TotalMilliseconds / maxTime.TotalMilliseconds);
    }
    
    protected bool HasDelta(Vector2 startPoint, Vector2 endPoint)
    {
        Debug.Log("HasDelta");
        
        // Both points get z = 1, which cancels in the subtraction, so this is the plain 2D
        // distance. With the default threshold 2, a move of (3,4) has length 5 and counts.
        return (new Vector3(endPoint.x, endPoint.y, 1) - new Vector3(startPoint.x, startPoint.y, 1)).magnitude >= TrackingThreshold;
    }

    protected void OnTouchEnd(Vector2 position)
    {
        Debug.Log("OnTouchEnd");

        // Ending a touch re-arms straight to Enabled with cleared values rather than disabling.
        StartTracking();
    }

    protected void Update()
    {
        if (_swipePhase == SwipePhases.Disabled)
        {
            return;
        }

        Debug.Log("touchCount: " + Input.touchCount);

        if (Input.touchCount > 0)
        {
            // Only the first touch is followed; further fingers are ignored.
            Touch touch = Input.touches[0];
            Vector2 position = touch.position;
            
            switch (touch.phase)
            {
                case TouchPhase.Began:
                {
                    OnTouchBegin(position);
                }
                break;
                
                case TouchPhase.Moved:
                {
                    OnTouchMoved(position);
                }
                break;
                
                case TouchPhase.Stationary:
                {
                    OnTouchStationary(position);
                }
                break;
                
                case TouchPhase.Ended:
                // A canceled touch is handled exactly like a lifted finger.
                case TouchPhase.Canceled:
                {
                    OnTouchEnd(position);
                }
                break;
            }

            // Stored after dispatch so handlers comparing against _lastPos see the previous
            // frame's position.
            _lastPos = position;
        }
        else 
        {
            // Mouse fallback. The move and stationary branches run on every frame without a press
            // or release, whether or not the button is held; their handlers act only while
            // Tracking.
            Vector2 position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

            if (Input.GetMouseButtonDown(0))
            {
                OnTouchBegin(position);
            }
            else if(Input.GetMouseButtonUp(0))
            {
                OnTouchEnd(position);
            }
            else if (HasDelta(_lastPos, position))
            {
                OnTouchMoved(position);
            }
            else
            {
                OnTouchStationary(position);
            }

            _lastPos = position;
        }
    }

    protected void OnGameEvent(CalteTro.EventSystem.GameEvent ge) 
    {
        if (ge.EventName == "SwipeOn")
        {
            Debug.Log("Received game event: " + ge.EventName); 
            StartTracking();
        }
        else if (ge.EventName == "SwipeOff")
        {
            Debug.Log("Received game event: " + ge.EventName); 
            StopTracking();
        }        
    }
}    

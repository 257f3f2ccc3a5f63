/*
 * Turns one upward drag, from touch or mouse, into shot parameters raised as game events. Update
 * routes input to the begin, move and end handlers. While tracking, each accepted sample raises a
 * counter; when it reaches _optimalTrackingSamples, pan, tilt and strength are computed and sent
 * once as TakeShot, then each further sample sends SetSpin. SwipeOn and SwipeOff toggle Enabled,
 * and a gesture that sent a trigger disables the component until the next SwipeOn.
 */
using CalteTro.EventSystem;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class Swipe : MonoBehaviour
{
    /// <summary>
    /// Pan and Spin are sines, so within -1..1; Tilt is step length over screen height; Strength
    /// falls as gesture time grows. Reset zeroes all four.
    /// </summary>
    public double Pan;
    public double Tilt;
    public double Strength;
    public double Spin;
    public bool Enabled;
    public bool IsTracking;

    /// <summary>
    /// Set when TakeShot or SetSpin is raised and cleared only by SwipeOn; while set, OnTouchEnd
    /// skips the forced shot and disables the component.
    /// </summary>
    private bool _isTriggerSent = false;

    [SerializeField]
    public int TrackingSamples = 10;

    private int _trackingSamples;
    /// <summary>
    /// Divisor used for the step positions and the trigger points. It is set to _trackingSamples in
    /// Start and in Reset.
    /// </summary>
    private int _optimalTrackingSamples;
    
    [SerializeField]
    public float TrackingThreshold = 0.005f;

    private float _trackingThreshold;
    
    [SerializeField]
    public float TrackingSensitivity = 1.0f;
    
    private float _trackingSensitivity;
    
    [SerializeField]
    public int TrackingTiming = 1000;

    private int _trackingTiming;

    // Tracking parameters
    
    private Vector2 _previousMouseState = Vector3.zero;
    private Vector2 _currentMouseState = Vector3.zero;
    /// <summary>
    /// Positions taken every _optimalTrackingSamples samples; Pan and Tilt measure the segment
    /// between them.
    /// </summary>
    private Vector2 _previousStepMouseState = Vector3.zero;
    private Vector2 _currentStepMouseState = Vector3.zero;
    private DateTime _lastStepTime;
    private int _sampleCounter = 0;
    private static double Alpha = 0.5;

    private void Start()
    {
        // The inspector values are copied once, so later changes to the public fields have no
        // effect.
        _trackingSamples = TrackingSamples;
        _optimalTrackingSamples = _trackingSamples;
        _trackingThreshold = TrackingThreshold;
        _trackingSensitivity = TrackingSensitivity;
        _trackingTiming = TrackingTiming;

        Events.instance.AddListener<GameEvent>(OnGameEvent);
    }

    void OnDestroy()
    {
        Events.instance.RemoveListener<GameEvent>(OnGameEvent);
    }

    private void Update()
    {
        // Ignore if not enabled
        if (!Enabled)
        {
            return;
        }
        
        // Touch input
        if (Input.touchCount > 0)
        {
            // Gesture detector
            Touch touch = Input.touches[0];
            Vector2 mousePosition = touch.position;

            switch (touch.phase)
            {
                case TouchPhase.Began:
                    // Only a touch that starts away from UI elements can begin a gesture, since
                    // any UI raycast hit rejects it; later phases are not filtered.
                    if (IsTouchValid(mousePosition))
                    {
                        OnTouchBegin(mousePosition);
                    }
                    break;
                case TouchPhase.Moved:
                    OnTouchMoved(mousePosition);
                    break;
                case TouchPhase.Stationary:
                    OnTouchStationary(mousePosition);
                    break;
                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    OnTouchEnd(mousePosition);
                    break;

            }
        }
        else
        {
            // Gesture detector

            Vector3 position = Input.mousePosition;
            Vector2 mousePosition = new Vector2(position.x, Input.mousePosition.y);

            // The mouse drives the same handlers: button down begins, button up ends, and any
            // other frame counts as a move when ValidateInput accepts it. OnTouchMoved then does
            // nothing unless a gesture is tracking.
            if (Input.GetMouseButtonDown(0))
            {
                if (IsTouchValid(mousePosition))
                {
                    OnTouchBegin(mousePosition);
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                OnTouchEnd(mousePosition);
            }
            else if (ValidateInput(mousePosition))
            {
                OnTouchMoved(mousePosition);
            }
            else
            {
                OnTouchStationary(mousePosition);
            }
        }
        
        // Let's try to compute the time diff between steps
        if (!IsTracking && Time.deltaTime > 0)
        {
            // Runs only between gestures, so the divisor stays fixed while a swipe is counted.
            int newTrackingSamples = (int)((_trackingTiming / 2.0) / Time.deltaTime);
            if (newTrackingSamples == 0)
            {
                newTrackingSamples = 1;
            }

            if (newTrackingSamples > _trackingSamples)
            {
                newTrackingSamples = _trackingSamples;
            }
            
            // Example: TrackingTiming 1000 at 0.02 s per frame gives 25000, capped to
            // TrackingSamples 10; with an old divisor of 10 it stays 10. At the minimum of 1 with
            // an old divisor of 10 it becomes (int)5.5 = 5.
            _optimalTrackingSamples = (int)(Alpha * newTrackingSamples + (1 - Alpha) * _optimalTrackingSamples);
        }
    }

    private bool IsTouchValid(Vector2 mousePosition)
    {	
        // ref: http://stackoverflow.com/questions/34291779/avoid-mouse-events-to-be-processed-by-all-panels
        PointerEventData ped = new PointerEventData(EventSystem.current) { position = mousePosition };
        List<RaycastResult> hits = new List<RaycastResult>();
        EventSystem.current.RaycastAll(ped, hits);

        if(hits.Count > 0){
            Debug.Log("Hit " + hits[0].gameObject.name);
            return false;
        }

        return true;
    }
    
    private void OnTouchStationary(Vector2 position)
    { 
    }
    
    private void OnTouchMoved(Vector2 position)
    {
        // Ignore if not enabled
        if (!Enabled)
        {
            return;
        }
        
        if (!IsTracking)
        {
            return;
        }

        if (!ValidateInput(position))
        {
            return;
        }
        
        // With a divisor of 10, the per-sample pair moves on every accepted sample and the step
        // pair at samples 10, 20, 30.
        _sampleCounter++;
        _previousMouseState = _currentMouseState;
        _currentMouseState = position;
        
        if (_sampleCounter % _optimalTrackingSamples == 0)
        {
            _previousStepMouseState = _currentStepMouseState;
            _currentStepMouseState = position;
        }
        
        ComputePan();
        ComputeTilt();
        ComputeStrength();
        ComputeSpin();
        
        SendTriggers();
    }

    private void SendTriggers()
    {
        // With a divisor of 10, sample 10 raises TakeShot with the three values joined by spaces,
        // and samples 11, 12 and on each raise SetSpin.
        if (_sampleCounter == _optimalTrackingSamples)
        {
            Debug.Log(string.Format("PAN={0:F2} TILT={1:F2} STRENGTH={2:F2}\n",
                    Pan * 180.0 / Math.PI, Tilt * 180.0 / Math.PI, Strength));
            Events.instance.Raise(new GameEvent("TakeShot", Pan + " " + Tilt + " " + Strength));
            _isTriggerSent = true;
        }
        else if (_sampleCounter / _optimalTrackingSamples >= 1)
        { // got a new movement for SPIN
            Debug.Log(string.Format("SPIN={0:F2}\n",
                    Spin));
            Events.instance.Raise(new GameEvent("SetSpin", Spin + string.Empty));
            _isTriggerSent = true;
        }
    }

    private void ComputeSpin()
    {
        if (_sampleCounter / _optimalTrackingSamples >= 1)
        {
            double mouseDeltaX = _currentMouseState.x - _previousMouseState.x;
            double mouseDeltaY = -(_currentMouseState.y - _previousMouseState.y);
            double alpha = Math.Atan2(mouseDeltaX, mouseDeltaY);
            Spin = -Math.Sin(alpha);
        }
    }

    private void ComputeStrength()
    {
        if (_sampleCounter == _optimalTrackingSamples)
        {
            // Measured from _lastStepTime, set by StartTracking, so this is the time from touch
            // down to the trigger sample. Example: 250 ms with TrackingTiming 1000 and sensitivity
            // 1 gives 0.75.
            double delta = (DateTime.Now - _lastStepTime).TotalMilliseconds;
            if (delta <= 0)
            { // just in case
                Strength = 1.0;
            }
            else if (delta >= _trackingTiming)
            { // user pressed the mouse and stayed still
                Strength = 0.0;
            }
            else
            {
                Strength = (1.0 - delta / _trackingTiming) * _trackingSensitivity;
            }
        }
    }

    private void ComputeTilt()
    {
        if (_sampleCounter == _optimalTrackingSamples)
        {
            // Example: a 50-pixel step on a 1000-pixel-high screen with sensitivity 1 gives 0.05.
            Tilt = Vector2.Distance(_previousStepMouseState, _currentStepMouseState) * _trackingSensitivity / Screen.height;
        }
    }

    private void ComputePan()
    {
        if (_sampleCounter == _optimalTrackingSamples)
        {
            double mouseDeltaX = _currentStepMouseState.x - _previousStepMouseState.x;
            double mouseDeltaY = -(_currentStepMouseState.y - _previousStepMouseState.y);
            // Example: a step 30 right and 40 up gives Atan2(30, -40) and Pan = 30 / 50 = 0.6; a
            // straight upward step gives about 0.
            double alpha = Math.Atan2(mouseDeltaX, mouseDeltaY);
            Pan = Math.Sin(alpha);
        }
    }
    
    private bool ValidateInput(Vector2 position)
    {
        // Screen y grows upward, so a sample counts only if it moved at least the threshold and
        // did not move down.
        return (Vector2.Distance(new Vector2(position.x, position.y),
                                 new Vector2(_previousMouseState.x, _previousMouseState.y)) >= _trackingThreshold)
               && position.y >= _previousMouseState.y;
    }
    
    /// <summary>
    /// Fired when the gesture ends, takes place on mouse up position.
    /// </summary>
    /// <param name="position">Final position where the gesture ended</param>
    private void OnTouchEnd(Vector2 position)
    {
        // Ignore if not enabled
        if (!Enabled)
        { 
            return;
        }
        
        // A release before the divisor sample, after at least two samples, forces the counter to
        // the divisor so the modulo test passes and the end position becomes the final step;
        // TakeShot is then sent.
        if (!_isTriggerSent && _sampleCounter > 1)
        { // small optimization
		    _sampleCounter = _optimalTrackingSamples;
            _previousMouseState = _currentMouseState;
            _currentMouseState = position;
            if (_sampleCounter % _optimalTrackingSamples == 0)
            {
                _previousStepMouseState = _currentStepMouseState;
                _currentStepMouseState = position;
            }

            ComputePan();
            ComputeTilt();
            ComputeStrength();
            ComputeSpin();

            SendTriggers();
        }
        // StopTracking must run before Enabled is cleared, because it returns early on a disabled
        // component and would leave IsTracking set.
        StopTracking();

        if (_isTriggerSent)
        { // just one gesture per mouse click 
            Enabled = false;
        }
    }
    
    /// <summary>
    /// Fired when the gesture starts, takes place on mouse down position.
    /// </summary>
    /// <param name="position">Position where the gesture started</param>
    private void OnTouchBegin(Vector2 position)
    { 
        // Only when enabled
        if (Enabled)
        { 
            StartTracking(position);
        }
    }
    
    /// <summary>
    /// Starts tracking the gesture from the given position
    /// </summary>
    public void StartTracking(Vector2 position)
    {
        // Ignore if not enabled
        if (!Enabled)
        {
            return;
        }
        
        // Ignore if already traching
        if (IsTracking)
        { 
            return;
        }

        // Both pairs start at the touch point, so the first step segment runs from here to the
        // divisor sample.
        _lastStepTime = DateTime.Now;
        _currentMouseState = position;
        _previousMouseState = _currentMouseState;
        _currentStepMouseState = position;
        _previousStepMouseState = _currentStepMouseState;
        IsTracking = true;
        Debug.Log(string.Format("\n########### START [{0}] ###########\n",
                _lastStepTime.ToString("HH:mm:ss")));
    }
    
    /// <summary>
    /// Resets tracking fields
    /// </summary>
    protected void Reset()
    {
        _sampleCounter = 0;

        // Restores the divisor to its upper bound; Update re-estimates it before the next gesture.
        _optimalTrackingSamples = _trackingSamples;
        
        // Strength normalized
        Tilt = 0;
        Pan = 0;
        Spin = 0;
        Strength = 0;
    }

    protected void OnGameEvent(GameEvent ge)
    {
        if (ge.EventName == "SwipeOn")
        {
            Debug.Log("Received game event: " + ge.EventName);

            SetEnabled(true);
            _isTriggerSent = false;
        }
        else if (ge.EventName == "SwipeOff")
        {
            Debug.Log("Received game event: " + ge.EventName);

            StopTracking();
            SetEnabled(false);
        }
    }

    /// <summary>
    /// Stops tracking and resets the tracking fields.
    /// </summary>
    public void StopTracking()
    {
        // Ignore if not enabled
        if (!Enabled)
        {
            return;
        }
        
        // Ignore if not tracking
        if (!IsTracking)
        { 
            return;
        }

        IsTracking = false;

        Reset();

        Debug.Log(string.Format("########### END [{0}] ###########\n",
                _lastStepTime.ToString("HH:mm:ss")));
    }

    /// <summary>
    /// Enables in game object
    /// </summary>
    private void SetEnabled(bool enabled)
    {
        Enabled = enabled;
    }

    private double ApproxRollingAverage(double avg, double input)
    {
        avg -= avg / _optimalTrackingSamples;
        avg += input / _optimalTrackingSamples;
        return avg;
    }
}

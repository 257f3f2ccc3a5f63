/*
 * Moves the main camera toward camera marker objects found by tag, in response to game events.
 * MoveCamera and FollowCamera start a blend whose progress grows by a speed that the brake factor
 * shrinks each frame. Update interpolates position and rotation from the current view toward the
 * target, while SwitchCamera jumps at once. TrackBegin and TrackEnd events carrying the tag
 * bracket each blend, and a switch raises TrackEnd alone.
 */
using UnityEngine;
using CalteTro.EventSystem;
using System.Globalization;

public class CameraPath : MonoBehaviour {
    public float Speed = 1f;
    public float Brake;
    /// <summary>
    /// Per-move speed, copied from Speed when a move starts and reduced by Brake each frame.
    /// </summary>
    private float _currSpeed;
    
    private bool _active;
    /// <summary>
    /// Blend progress, from 0 to 1.
    /// </summary>
    private float _pos;

    private enum CameraMode
    {
        Linear
    }
    private CameraMode _mode;
    private Vector3 _translation;
    private Quaternion _rotation;
    private GameObject _mainCamera;
    /// <summary>
    /// Transform blended from: the camera itself after Start or after a move ends, or else the last
    /// SwitchCamera target.
    /// </summary>
    private Transform _currView;
    private string _currentCamera;
    private bool _follow;

    /// <summary>
    /// Speed and brake are scaled by the parent's z world scale, as are the values from the
    /// SetCameraSpeed and SetCameraBrake events.
    /// </summary>
    public void SetSpeed(float speed)
    {
        Speed = speed*transform.parent.lossyScale.z;
    }

    public void SetBrake(float brake)
    {
        Brake = brake * transform.parent.lossyScale.z;
    }

    // Use this for initialization
    void Start () {
        Events.instance.AddListener<GameEvent>(OnGameEvent);
        _mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
        _currView = _mainCamera.transform;
        _currSpeed = Speed;
    }

    void OnDestroy()
    {
        Events.instance.RemoveListener<GameEvent>(OnGameEvent);
    }

    private void OnGameEvent(GameEvent e)
    {
        switch(e.EventName)
        {
            case "SetCameraSpeed":
                // Invariant culture keeps the decimal point fixed regardless of the device locale.
                Speed = float.Parse(e.EventParameter, CultureInfo.InvariantCulture) * transform.parent.lossyScale.z;
                break;
            case "SetCameraBrake":
                Brake = float.Parse(e.EventParameter, CultureInfo.InvariantCulture)* transform.parent.lossyScale.z;
                break;
            case "SetCameraMode":
                _mode = (CameraMode)int.Parse(e.EventParameter);
                break;
            case "MoveCamera":
                GameObject cameraTo = GameObject.FindGameObjectWithTag(e.EventParameter);
                if (cameraTo != null)
                {
                    _currentCamera = e.EventParameter;
                    Events.instance.Raise(new GameEvent("TrackBegin", _currentCamera));

                    _translation = cameraTo.transform.position;
                    _rotation = cameraTo.transform.rotation;
                    _currSpeed = Speed;

                    _pos = 0f;
                    _follow = false;
                    _active = true;
                }
                break;
            case "FollowCamera":
                GameObject follow = GameObject.FindGameObjectWithTag(e.EventParameter);
                if (follow != null)
                {
                    _currentCamera = e.EventParameter;
                    Events.instance.Raise(new GameEvent("TrackBegin", _currentCamera));

                    _translation = follow.transform.position;
                    _rotation = follow.transform.rotation;
                    _currSpeed = Speed;
                    _pos = 0f;
                    _follow = true;

                    _active = true;
                }
                break;
            case "SwitchCamera":
                GameObject cameraSwitch = GameObject.FindGameObjectWithTag(e.EventParameter);
                if (cameraSwitch != null)
                {
                    _currentCamera = e.EventParameter;
                    // Later moves blend from this marker's transform rather than from the camera,
                    // until a move ends.
                    _currView = cameraSwitch.transform;
                    _mainCamera.transform.position = cameraSwitch.transform.position;
                    _mainCamera.transform.rotation = cameraSwitch.transform.rotation;

                    _follow = false;
                    _active = false;
                    _pos = 0;
                    Events.instance.Raise(new GameEvent("TrackEnd", _currentCamera));
                }
                break;
        }
    }

    // Update is called once per frame
    void Update () {
	    if (_active)
        {
            _pos += Time.deltaTime * _currSpeed;

            // Brake is a per-frame factor. With Speed 1 and Brake 0.01 at 60 fps, progress would
            // total about 1.67, so the move reaches 1; with Brake 0.1 it stalls near 0.17 and ends
            // when the speed falls below 0.0001.
            _currSpeed *= (1-Brake);

            if (_pos > 1f || _currSpeed < 0.0001f)
            {
                if (_pos > 1f)
                {
                    // Clamping keeps the final lerp exactly on the target.
                    _pos = 1f;
                }
                _active = false;
                _follow = false;
                _currView = _mainCamera.transform;
                Events.instance.Raise(new GameEvent("TrackEnd", _currentCamera));
            }

            if (_follow)
            {
                // Follow re-reads the tagged object each frame and aims from the blend start
                // toward it.
                GameObject follow = GameObject.FindGameObjectWithTag(_currentCamera);
                _translation = follow.transform.position;
                _rotation = Quaternion.LookRotation(_translation - _currView.transform.position, Vector3.up);
            }
            // Both sides are interpolated from the start view, with _pos in 0..1 as progress. After a
            // move's end (and at Start) the start view is the camera itself, so each frame blends on
            // from where it is: a follow keeps up with the ball and a braked move still arrives.
            _mainCamera.transform.position = Vector3.Lerp(_currView.transform.position, _translation, _pos);
            _mainCamera.transform.rotation = Quaternion.Slerp(_currView.transform.rotation, _rotation, _pos);
        }
	}
}

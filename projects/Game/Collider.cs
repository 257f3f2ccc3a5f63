/*
 * Watches for the object tagged TargetName entering this mesh's bounds during a shot and raises
 * one DeflectBall event per entry. A TakeShot event arms it, and BallStopped or ShotEnd disarms
 * it. While armed, Update tests a unit box around the target against the MeshCollider bounds, and
 * _isTriggered blocks repeat events until the target leaves.
 */
using UnityEngine;
using CalteTro.EventSystem;

public class Collider : MonoBehaviour
{

    public string TargetName = "Ball";
    public float Coefficient = 1.0f;

    public enum DeflectionType
    {
        LeftRight,
        ForwardBack,
        UpDown,
    }

    public DeflectionType Deflection;

    private string _targetName;

    private bool _isActive;
    private bool _isTriggered;

    void Start()
    {
        // The tag is read only here, so later changes to TargetName have no effect.
        _targetName = TargetName;
        Events.instance.AddListener<GameEvent>(OnGameEvent);
    }

    private void OnDestroy()
    {
        Events.instance.RemoveListener<GameEvent>(OnGameEvent);
    }

    void Update()
    {

        if (_isActive)
        {
            GameObject go = GameObject.FindGameObjectWithTag(_targetName);
            if (go != null)
            {
                Vector3 ballPosition = go.transform.position;
                Vector3 goalPosition = transform.position;

                // A 1x1x1 box centred on the target's position stands in for the target's own
                // size.
                bool intersect = GetComponent<MeshCollider>().bounds.Intersects(new Bounds(ballPosition, Vector3.one));
                if (intersect)
                {
                    if (_isTriggered)
                    {
                        return;
                    }

                    _isTriggered = true;

                    // One axis is flipped and the result is scaled, so LeftRight with Coefficient
                    // 2 sends (-2,2,2) as formatted text.
                    Vector3 normal = Vector3.one;
                    switch (Deflection)
                    {
                        case DeflectionType.LeftRight:
                            normal.x = -1.0f;
                            break;
                        case DeflectionType.ForwardBack:
                            normal.z = -1.0f;
                            break;
                        case DeflectionType.UpDown:
                            normal.y = -1.0f;
                            break;
                    }

                    Events.instance.Raise(new GameEvent("DeflectBall", Utilities.FormatVector(normal * Coefficient)));
                } else {
                    _isTriggered = false;
                }
            }
        }
    }

    protected void OnGameEvent(GameEvent ge)
    {
        switch (ge.EventName)
        {
            case "TakeShot":
                _isActive = true;
                _isTriggered = false;
                break;
            case "BallStopped":
            case "ShotEnd":
                _isActive = false;
                _isTriggered = false;
                break;
        }
    }
}

/*
 * Places a randomly chosen bonus target within this object's mesh bounds at each shot and detects
 * when the ball passes through it. On ShotBegin, UpdateTarget picks a precision bonus, an
 * extra-ball bonus or none, and positions the Bonus sprite. Update then follows the object tagged
 * "Ball" frame by frame and tests where its path crosses the bonus plane along z. A hit hides the
 * bonus, shows a message, raises score or ball events, stores hit statistics and spawns coins. At
 * most one hit counts per shot, because _isTriggerFired stays set until the next ShotBegin.
 */
using UnityEngine;

public class Target : MonoBehaviour 
{
    public enum TargetType {BonusPrecision, BonusBall, BonusNone};

    private const float coinDispersion = 2.0f;
    /// <summary>
    /// Used as a loop bound, so 5.0 yields exactly five coins per hit.
    /// </summary>
    private const float numCoins = 5.0f;

    private TargetType _targetType = TargetType.BonusNone;
    private bool _isTriggerFired;
    /// <summary>
    /// Ball position from the previous frame; ShotBegin resets it to the origin.
    /// </summary>
    private Vector3 _lastTargetPosition;
    private int _targetsHit;
    private int _targetsTotal;

    public GameObject Bonus;
    public GameObject Message;

    public string PrecisionTarget;
    public string ShotTarget;
    public string PrecisionTargetHit;
    public string ShotTargetHit;

    public GameObject coinPreFab;

    private GameObject _particles;
    public int PrecisionBonus = 5000;
    public int ShotBonus = 2;

    // Use this for initialization
    void Start () 
    {
        CalteTro.EventSystem.Events.instance.AddListener<CalteTro.EventSystem.GameEvent>(OnGameEvent);
    }

    private void OnDestroy() 
    {
        CalteTro.EventSystem.Events.instance.RemoveListener<CalteTro.EventSystem.GameEvent>(OnGameEvent);    
    }

    // Update is called once per frame
    void Update () 
    {
        // Nothing is checked once this shot has scored a hit or when no target was chosen.
        if (!_isTriggerFired && _targetType != TargetType.BonusNone)
        {
            // The ball is looked up by tag each frame; frames without it leave the previous
            // position unchanged.
            GameObject ball = GameObject.FindGameObjectWithTag("Ball");
            if (ball != null)
            {
                Vector3 newPosition  = ball.transform.position;
                Vector3 bonusPosition = Bonus.transform.position;

                // A hit can only register on the frame the ball moves from below the bonus z to
                // above it; movement the other way is never tested.
                if (_lastTargetPosition.z < bonusPosition.z && newPosition.z > bonusPosition.z)
                {
                    // Fraction of this frame's movement at which z reaches the bonus plane.
                    // Previous z 0, new z 10, bonus z 4: tFactor is 0.4 and intersect lies 40%
                    // along the segment. The condition above keeps the denominator positive.
                    float tFactor           = (bonusPosition.z - _lastTargetPosition.z) / (newPosition.z - _lastTargetPosition.z);
                    Vector3 intersect       = _lastTargetPosition + (newPosition - _lastTargetPosition) * tFactor;
                    Vector3 bonusSize       = Bonus.transform.lossyScale;
                    float sqrDistance       = (intersect - Bonus.transform.position).sqrMagnitude;

                    float radiusSquared = bonusSize.x * bonusSize.x;

                    // Halving the squared distance makes the accepted radius about 1.41 times the
                    // bonus x scale. With x scale 1, a crossing 1.2 units from the centre gives
                    // 1.44/2 = 0.72 < 1 and counts.
                    if ( sqrDistance / 2 < radiusSquared)
                    {
                        _isTriggerFired = true;
                        Debug.Log("Target hit!");

                        // Clearing the sprite hides the bonus while its GameObject stays in place
                        // for later placements.
                        Bonus.GetComponent<SpriteRenderer>().sprite = null;

                        switch (_targetType)
                        {
                            case TargetType.BonusPrecision:
                            {
                                Message.GetComponent<SpriteRenderer>().sprite = SpriteRepository.GetSprite("Sprites/" + PrecisionTargetHit);
                                CalteTro.EventSystem.Events.instance.Raise(new CalteTro.EventSystem.GameEvent("AddScore", PrecisionBonus + string.Empty)); 
                            } break;

                            case TargetType.BonusBall:
                            {
                                Message.GetComponent<SpriteRenderer>().sprite = SpriteRepository.GetSprite("Sprites/" + ShotTargetHit);
                                CalteTro.EventSystem.Events.instance.Raise(new CalteTro.EventSystem.GameEvent("AddBall", ShotBonus + string.Empty)); 
                            } break;
                        }

                        // need to restart the animation
                        Message.GetComponent<Animation>().Rewind();
                        // Rewinding first makes Play start from the first frame even if the
                        // animation finished on an earlier hit.
                        Message.GetComponent<Animation>().Play();

                        CalteTro.EventSystem.Events.instance.Raise(new CalteTro.EventSystem.GameEvent("TargetHit"));

                        _targetsHit++;
                        // The running count is stored as a string under "stats"; it restarts from
                        // zero at SessionSetupBegin, not from the stored value.
                        CalteTro.RegistryManagerUnity.Instance.SetLocalProperty("stats", "targets", _targetsHit + string.Empty);

                        //Instatiate Coins
                        for (int i = 0; i < numCoins; i++)
                        {
                            // Each coin gets its own random offset of up to 2 units in x and y
                            // around the bonus centre, with none in z.
                            Vector3 randomness = new Vector3 (Random.Range(-coinDispersion, coinDispersion),Random.Range(-coinDispersion, coinDispersion), 0.0f);
                            Instantiate(coinPreFab, Bonus.transform.position + randomness, Quaternion.identity); 
                        }               
                    }  
                }

                _lastTargetPosition = newPosition;
            }
        }
    }

    protected void OnGameEvent(CalteTro.EventSystem.GameEvent ge)
    {
        switch (ge.EventName)
        {
            case "Missed":
            {
                Debug.Log("Received game event: " + ge.EventName);
                // Hiding the bonus after a miss or goal is only visual; _targetType and the hit
                // check are left as they are.
                Bonus.GetComponent<SpriteRenderer>().sprite = null;
            }
            break;

            case "Scored":
            {
                Debug.Log("Received game event: " + ge.EventName);
                Bonus.GetComponent<SpriteRenderer>().sprite = null;
            } 
            break;

            case "ShotBegin":
            {
                Debug.Log("Received game event: " + ge.EventName);
                _isTriggerFired = false;
                // Clearing the trigger and previous position arms the hit test before a new target
                // is chosen.
                _lastTargetPosition = Vector3.zero;
                UpdateTarget();
            }
            break;

            case "SessionSetupBegin":
            {
                Bonus.GetComponent<SpriteRenderer>().sprite = null;
                Message.GetComponent<SpriteRenderer>().sprite = null;
                // Counters restart per session, so the stored statistics are overwritten from zero
                // at the next hit or shown target.
                _targetsHit = 0;
                _targetsTotal = 0;
            }
            break;
        }
    }

    private void UpdateTarget()
    {
        Message.GetComponent<SpriteRenderer>().sprite = null;

        // One roll decides the type: below 0.2 a precision bonus, 0.2 up to 0.4 an extra-ball
        // bonus, otherwise none, roughly 20%, 20% and 60%.
        float targetChance = Random.value;
        if (targetChance < 0.2f)
        {
            _targetType = TargetType.BonusPrecision;
            Bonus.GetComponent<SpriteRenderer>().sprite = SpriteRepository.GetSprite("Sprites/" + PrecisionTarget);
            // Only rounds that show a target add to the total stored as targets-total.
            _targetsTotal++;
            CalteTro.RegistryManagerUnity.Instance.SetLocalProperty("stats", "targets-total", _targetsTotal + string.Empty);
        }
        else if (targetChance < 0.4f)
        {
            _targetType = TargetType.BonusBall;
            Bonus.GetComponent<SpriteRenderer>().sprite = SpriteRepository.GetSprite("Sprites/" + ShotTarget);
            _targetsTotal++;
            CalteTro.RegistryManagerUnity.Instance.SetLocalProperty("stats", "targets-total", _targetsTotal + string.Empty);
        }
        else
        {
            _targetType = TargetType.BonusNone;
            Bonus.GetComponent<SpriteRenderer>().sprite = null;
        }

        if (_targetType != TargetType.BonusNone)
        {
            // This object's own mesh bounds define the area the bonus may be placed in.
            Bounds b = this.GetComponent<MeshRenderer>().bounds;

            Debug.Log(string.Format("Target X range is {0} to {1}", b.min.x, b.max.x));
            Debug.Log(string.Format("Target Y range is {0} to {1}", b.min.y, b.max.y));

            Vector3 v = new Vector3 (b.min.x, b.min.y, b.center.z);

            // Read after the sprite was assigned above, so the size belongs to the sprite just
            // chosen.
            Bounds bonusBounds = Bonus.GetComponent<SpriteRenderer>().bounds;
            
            v.x += bonusBounds.size.x / 2;
            v.y += bonusBounds.size.y / 2;

            // Starting at the lower-left corner plus half the sprite, a random share of the spare
            // width and height keeps the whole sprite inside. Area x from 0 to 10 with a 2-wide
            // sprite: the centre lands between 1 and 9.
            v.x += (b.size.x - bonusBounds.size.x)*Random.value;
            v.y += (b.size.y - bonusBounds.size.y)*Random.value;

            Bonus.transform.position = v;
       }
    }
}

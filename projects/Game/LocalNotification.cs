/*
 * Turns one configured game event into a device notification. When an event whose name equals
 * Event arrives, it shows Title and Message at once if Delay is zero; otherwise it schedules them
 * with Delay passed as the delay.
 */
using UnityEngine;
using CalteTro;
using CalteTro.EventSystem;

public class LocalNotification : MonoBehaviour {

    public int Delay = 0;

    public string Title = "Local Notification";
    public string Message = "This is a local notification";
    /// <summary>
    /// Compared by exact string equality against each incoming event's name.
    /// </summary>
    public string Event = string.Empty;

    void Start() {

        Events.instance.AddListener<GameEvent>(OnGameEvent);
    }

    void OnDestroy() {

        Events.instance.RemoveListener<GameEvent>(OnGameEvent);
    }

    void OnGameEvent(GameEvent e) {

        if (e.EventName == Event) {

            Debug.Log("Received game event: " + e.EventName);

            if (Delay == 0) {

                AccountManagerUnity.Instance.ShowLocalNotification(Title, Message);
            }
            else {

                AccountManagerUnity.Instance.ScheduleLocalNotification(Title, Message, Delay);
            }
        }
    }

    void Update() {
    }
}

/*
 * Registers the device for Android push notifications and offers local notification helpers
 * through a singleton component that is found or created on first use. Start hands this provider
 * to the account manager, initialises push, subscribes to the registration result and then
 * registers the device. A successful result fills ServerId, TokenId, Context and Protocol before
 * asking the account manager to register for notifications. The local notification methods pass
 * straight through to UM_NotificationController.
 */
using UnityEngine;
using CalteTro;
using CalteTro.EventSystem;

public class NotificationProvider : MonoBehaviour, INotificationProvider {

    #region Singletonesque
    private static NotificationProvider _instance;
    #endregion

    public string NotificationAppName = "<app name>";
    public string NotificationServerID = "<id>";

    /// <summary>
    /// Uses an instance already in the scene if there is one; otherwise it finds or creates a
    /// GameObject named "(singleton) NotificationProvider", adds this component to it and keeps
    /// that object across scene loads.
    /// </summary>
    public static NotificationProvider Instance {
        get {
            if (_instance == null) {

                _instance = FindObjectOfType(typeof(NotificationProvider)) as NotificationProvider;

                if (_instance == null) {

                    string objectName = "(singleton) " + typeof(NotificationProvider).ToString();

                    GameObject singleton = GameObject.Find(objectName);
                    if (singleton == null) {
                        singleton = new GameObject();
                        singleton.name = objectName;
                    }

                    Debug.Log(objectName);

                    _instance = singleton.AddComponent<NotificationProvider>();
                    DontDestroyOnLoad(singleton);
                }
            }

            return _instance;
        }
    }

    /// <summary>
    /// Outside code cannot call new on this type; instances come from the scene or from
    /// AddComponent in Instance.
    /// </summary>
    protected NotificationProvider() {
    }

    #region INotificationProvider
    /// <summary>
    /// Settable only from inside the assembly; these stay unset until a successful registration
    /// result arrives.
    /// </summary>
    public string ServerId { get; internal set; }
    public string TokenId { get; internal set; }
    public string Context { get; internal set; }
    public NotificationProviderProtocol Protocol { get; internal set; }
    #endregion

    void Start() {

        AccountManagerUnity.Instance.AddNotificationProvider("Android", this);

        SA_Singleton<GoogleCloudMessageService>.Instance.InitPushNotifications();
        // The handler is attached before RgisterDevice, so a result raised during registration is
        // not missed.
        GoogleCloudMessageService.ActionCMDRegistrationResult += Android_OnRegistrationResult;
        SA_Singleton<GoogleCloudMessageService>.Instance.RgisterDevice();        
    }

    void OnDestroy() {
        // Without this, the static event would keep calling into this destroyed component.
        GoogleCloudMessageService.ActionCMDRegistrationResult -= Android_OnRegistrationResult;
    }

    private void Android_OnRegistrationResult(GP_GCM_RegistrationResult result) {

        if (result.isSuccess) {

            // Cache relevant push notification elements
            TokenId = SA_Singleton<GoogleCloudMessageService>.Instance.registrationId;
            ServerId = NotificationServerID;
            Protocol = NotificationProviderProtocol.C2Dm;
            Context = NotificationAppName;           
            
            string message = null;
            string remoteEvent = null;

            // Register                    
            AccountManagerUnity.Instance.RegisterForNotifications(message, remoteEvent);

            Debug.Log("TokenId=" + TokenId);
            Debug.Log("ServerId=" + ServerId);
            Debug.Log("Protocol=" + Protocol);
        }
        else {

            Debug.LogError("Unable to generate token for Android push notification");
        }       
    }

    private void Android_OnMessageLoaded(string lastMessage) {
    }


    void Update() {
    }

    #region Local notifications
    public void ShowLocalNotification(string title, string message) {

        SA_Singleton<UM_NotificationController>.Instance.ShowNotificationPoup(title, message);
    }

    /// <summary>
    /// Returns the id from the notification controller, which CancelScheduledLocalNotification
    /// takes to cancel that one notification.
    /// </summary>
    public int ScheduleLocalNotification(string title, string message, int msec) {

        return SA_Singleton<UM_NotificationController>.Instance.ScheduleLocalNotification(title, message, msec);
    }

    public void CancelScheduledLocalNotification(int notificationId) {

        SA_Singleton<UM_NotificationController>.Instance.CancelLocalNotification(notificationId);
    }

    public void CancelAllScheduledLocalNotifications() {

        SA_Singleton<UM_NotificationController>.Instance.CancelAllLocalNotifications();
    }
    #endregion
}

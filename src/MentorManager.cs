/*
 * Sets up the Mentor analytics service when the component is enabled, and forwards session and
 * action events to it. Sending is deferred until the backend reports a user id, and each event
 * gets its user id filled in by a hook that runs before sending. App pause, resume and quit events
 * from Main become session end, begin and end events. Other code reaches the manager through the
 * static instance set in OnEnable.
 */
using System.Collections;
using UnityEngine;
using SoltaVex.Services.Mentor;

public class MentorManager : MonoBehaviour
{
  private static MentorManager _instance;
  public static MentorManager instance { get { return _instance; } }

  private bool _started;
  private bool _isAppPaused;

	//
  // Unity Messages
  //

  void OnEnable() {
    _instance = this;

    // This runs on every enable, so re-enabling repeats setup and subscribes the Main and backend
    // handlers again.
    StartAnalytics();
  }

  //
  // Service
  //

  private void StartAnalytics() {
    _started = true;

    // setup user
    MentorUser mentorUser = new MentorUser();

    // setup config
    MentorConfig mentorConfig = new MentorConfig();
    {
      mentorConfig.showDebugEvents = true;
      mentorConfig.showEventResponse = true;

      // With isDevGame false, isProd is true, so the production id and secret branches are the
      // ones taken.
      mentorConfig.isDevGame = false;
      mentorConfig.clientVersion = Application.version;

      bool isProd = !mentorConfig.isDevGame;
      if(isProd) {
        mentorConfig.appId = "YOUR_PROD_ANALYTICS_APP_ID"; 
      } else {
        mentorConfig.appId = "YOUR_DEV_ANALYTICS_APP_ID";
      }

      // The platform is reported as android whatever device the app runs on.
      mentorConfig.platform = "android";

      if(isProd) {
        mentorConfig.appSecret = "YOUR_PROD_ANALYTICS_APP_SECRET";
      } else {
        mentorConfig.appSecret = "YOUR_DEV_ANALYTICS_APP_SECRET";
      }

      mentorConfig.onBeforeSendEvent = UpdateEventUID;
    }

    // setup mentor service
    Mentor.Instance.Setup(mentorConfig, mentorUser);

    // add a logger
    Mentor.Instance.deferSendingEvents = true;
    // Deferral is already on at this point, so the SessionBeginEvent below is held until a uid
    // arrives.
    Mentor.Instance.AddLogger<MentorLogger>();

    Main.instance.backendManager.OnUIDRetrieved += RetrievedUID;

    Mentor.Instance.SendEvent(new SessionBeginEvent());

    Main.onApplicatePause += OnApplicationPaused;
    Main.onApplicateResume += OnApplicationResumed;
    Main.onApplicateQuit += OnApplicationClosed;
  }

  private void RetrievedUID(string uid) {
    // Unsubscribes itself, so only the first uid received turns deferral off.
    Main.instance.backendManager.OnUIDRetrieved -= RetrievedUID;
    Mentor.Instance.deferSendingEvents = false;
  }

  // this is necessary because the event obj is created before the uid exists
	private void UpdateEventUID(Hashtable evt) {
    string uid = Main.instance.backendManager.uid;
    // Each event must carry a "user" Hashtable; without one, userData is null and the next line
    // throws.
    Hashtable userData = evt["user"] as Hashtable;
    userData["id"] = uid; 
  }

  private void OnApplicationPaused(Main sender, System.EventArgs e) {
    SendEvent(new SessionEndEvent(null, null, "appPaused"));
  }

  private void OnApplicationResumed(Main sender, System.EventArgs e) {
    SendEvent(new SessionBeginEvent());
  }

  private void OnApplicationClosed(Main sender, System.EventArgs e) {
    SendEvent(new SessionEndEvent(null, null, "appQuit"));
  }

	//
  // Public Events
  //

  public void SendEvent(MentorEvent e) {
    Mentor.Instance.SendEvent(e);
  }

  public void SendActionEvent(string name, string val = null) {
    SendEvent(new ActionEvent(name, val));
  }
}

using System.Collections;
using UnityEngine;

using SoltaVex.Services.Mentor;

public class MentorUser : IMentorUserData
{
  public MentorUser() {
  }

	//
	// Mentor Interface Implementation
	//

  /// <summary>
  /// Gets any stats a user might have.
  /// </summary>
  /// <returns>The user stats.</returns>
  public Hashtable GetUserStats() {
    Hashtable data = new Hashtable();

    // The uid can be null before the backend replies; "undefined" is sent then and later replaced
    // by UpdateEventUID.
    string uid = Main.instance.backendManager.uid;

    data.Add("id", uid ?? "undefined");
    // Level is always reported as 0.
    data.Add("level", 0);
    data.Add("device_model", SystemInfo.deviceModel);
    data.Add("device_os", SystemInfo.operatingSystem);

    return data;
  }
}

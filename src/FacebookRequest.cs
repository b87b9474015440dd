/*
 * Wraps one Facebook app request as an ISocialRequest, holding the id, message, data payload and
 * users given to the constructor, with FacebookService.instance as its provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;


public class FacebookRequest : ISocialRequest
{
    private string _id;
    public FacebookRequest(string id, string message, string data, SocialUser fromUser, IEnumerable<SocialUser> toUsers)
    {
        _id = id;
        payload = data;
        this.message = message;
        this.fromUser = fromUser;
        this.toUsers = toUsers;
    }
    public ISocialRequestProvider provider { get { return FacebookService.instance; } }
    public string providerID { get { return _id; } }
    public string payload { get; private set; }
	public string message { get; private set; }
	public SocialUser fromUser { get; private set; }
	public IEnumerable<SocialUser> toUsers { get; private set; }
    /// <summary>
    /// Accept and Ignore act the same: both ask FacebookService to delete this request alone,
    /// passed as a one-item sequence, and relay its completion and error callbacks.
    /// </summary>
    public void Accept(System.Action onComplete, System.Action<string> onError) { FacebookService.instance.DeleteRequests(Enumerable.Repeat<ISocialRequest>(this, 1), onComplete, onError); }
    public void Ignore(System.Action onComplete, System.Action<string> onError) { FacebookService.instance.DeleteRequests(Enumerable.Repeat<ISocialRequest>(this, 1), onComplete, onError); }
}

public class FacebookNotInitializedException : Exception { }

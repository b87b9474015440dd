// Stand-in for the Zendesk SDK for Unity (ZendeskSDK): there is no support desk here; each call is accepted and logged.
using System.Collections;
using UnityEngine;

namespace ZendeskSDK
{
    public static class ZDKConfig
    {
        public static void Initialize(GameObject gameObject, string zendeskUrl, string applicationId, string oauthClientId)
        {
            Debug.Log("Zendesk: Initialize " + zendeskUrl);
        }

        public static void AuthenticateAnonymousIdentity(string name, string email, string externalId)
        {
            Debug.Log("Zendesk: AuthenticateAnonymousIdentity " + externalId);
        }

        public static void SetCustomFields(Hashtable customFields)
        {
            Debug.Log("Zendesk: SetCustomFields (" + customFields.Count + " fields)");
        }

        public static void CallbackResponse(string results)
        {
            Debug.Log("Zendesk: CallbackResponse " + results);
        }
    }

    public static class ZDKHelpCenter
    {
        public static void ShowHelpCenter()
        {
            Debug.Log("Zendesk: ShowHelpCenter");
        }
    }

    public static class ZDKRequests
    {
        public static void ShowRequestCreation()
        {
            Debug.Log("Zendesk: ShowRequestCreation");
        }
    }
}

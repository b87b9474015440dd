using System;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Expected server response before game can continue
/// </summary>
public abstract class BackendResponse
{
    /// <summary>
    /// True if request was successful
    /// </summary>
    public bool success = false;

    /// <summary>
    /// HTTP response code returned from server
    /// </summary>
    public long responseCode { get; private set; }

    /// <summary>
    /// Error message
    /// </summary>
    public string error = null;

    protected BackendResponse()
    {
        
    }

    /// <summary>
    /// Convert WWW to type of Response
    /// </summary>
    public static T Create<T>(UnityWebRequest completedRequest) where T : BackendResponse, new()
    {
        // On a transport error, only responseCode and error are set and the body is not read.
        // Otherwise the JSON body overwrites the public fields of a fresh instance, and fields
        // missing from it keep their defaults, such as success false.
        T instance = new T();
        if (completedRequest.isError)
        {
            instance.responseCode = completedRequest.responseCode;
            instance.error = completedRequest.error;
            instance.success = false;
        }
        else
        {
            var json = Encoding.UTF8.GetString(completedRequest.downloadHandler.data);
            try
            {
                JsonUtility.FromJsonOverwrite(json, instance); //Pops an error if not formatted correctly
            }
            catch
            {
                // A body that fails to parse gives MALFORMED_RESPONSE. responseCode still comes
                // from the request, so a 2xx code still counts as alive.
                instance.success = false;
                instance.error = "MALFORMED_RESPONSE";
            }

            instance.responseCode = completedRequest.responseCode;
        }
         
        return instance;
    }

    /// <summary>
    /// Returns a pre-made response for "server did not respond in time" scenarios
    /// </summary>
    public static T CreateTimeoutResponse<T>() where T : BackendResponse, new()
    {
        T instance = new T();
        instance.success = false;
        // Code 0 places this response in the dead range checked by WrapHandleConnection.
        instance.responseCode = 0;
        instance.error = "TIMEOUT";
        return instance;
    }
}

/*
 * Routes an incoming deep-link URI to the one DeepLinkHandler subclass that claims its query
 * parameters, and reports through a promise whether a handler ran. HandleDeepLink parses the query
 * into a key/value dictionary, asks each discovered handler's Matches, and calls Handle on the
 * single match with the login flow delegate. Handlers are found once by reflection and then
 * cached. The Facebook request handler, matched by a request_ids parameter, either starts the game
 * on Facebook at once or first asks the player, through dialogs and the delegate, which account to
 * use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Reflection;

public class DeepLinkManager : MonoBehaviour
{
	/// <summary>
	/// Resolves false for a null or empty uri or when no handler matches. Resolves true only once
	/// the matching handler's promise resolves, and rejects with that handler's error if it fails.
	/// </summary>
	public static RSG.IPromise<bool> HandleDeepLink(string uri, IDeepLinkLoginFlowDelegate loginFlowDelegate)
    {
        var promise = new RSG.Promise<bool>();
        if (string.IsNullOrEmpty(uri))
        {
            promise.Resolve(false);
            return promise;
        }
		// new Uri throws UriFormatException for a string it can't parse as an absolute URI.
		Uri uriObj = new Uri(uri);
        // Splits the query on & and then on =, with no URL-decoding: ?request_ids=12&ref gives
        // request_ids → 12 and ref → an empty string. A repeated key makes ToDictionary throw.
        var queryDict = uriObj.Query.TrimStart('?').Split('&').Select(x =>
        {
            var keyValuePair = x.Split('=');
            return new { key = keyValuePair[0], value = keyValuePair.Length > 1 ? keyValuePair[1] : string.Empty };
        }).ToDictionary(x => x.key, x => x.value);
        // SingleOrDefault throws if two handlers match, so the Matches rules of the handlers must
        // not overlap.
        var deepLinkType = DeepLinkHandler.deepLinkTypes.Where(x => x.Matches(queryDict)).SingleOrDefault();
        if (deepLinkType != null)
        {
            deepLinkType.Handle(queryDict, loginFlowDelegate).Then(() => promise.Resolve(true)).Catch(exc => promise.Reject(exc));
        }
        else
        {
            Debug.LogWarning("No handler for uri: " + uri);
            promise.Resolve(false);
        }
        return promise;
    }
}

public abstract class DeepLinkHandler 
{ 
    private static List<DeepLinkHandler> _deepLinkTypesCache;

    public static IEnumerable<DeepLinkHandler> deepLinkTypes
    {
        get
        {
            if (_deepLinkTypesCache == null)
            {
                // On first use, scans every type in every loaded assembly and creates one instance
                // of each concrete subclass, so each subclass needs a parameterless constructor.
                // Assemblies loaded after this first access are not rescanned.
                _deepLinkTypesCache = (from x in AppDomain.CurrentDomain.GetAssemblies().SelectMany(x => x.GetTypes())
                                       where x.IsAbstract == false && typeof(DeepLinkHandler).IsAssignableFrom(x)
                                       select Activator.CreateInstance(x) as DeepLinkHandler).ToList();
            }
            return _deepLinkTypesCache;
        }
    }

	public abstract bool Matches(Dictionary<string, string> parameters);
	public abstract RSG.IPromise Handle(Dictionary<string, string> parameters, IDeepLinkLoginFlowDelegate loginFlowDelegate);
}

public class HandleFacebookRequestDeepLinkHandler : DeepLinkHandler
{
    public override bool Matches(Dictionary<string, string> parameters)
    {
        return parameters.ContainsKey("request_ids");
    }

    /// <summary>
    /// When already logged in, goes straight to StartGame on the Facebook account with the Home
    /// scene. Otherwise the player chooses between Facebook and the plain login. Only a
    /// non-Facebook account starts with no scene and no intro callback.
    /// </summary>
    public override RSG.IPromise Handle(Dictionary<string, string> parameters, IDeepLinkLoginFlowDelegate loginFlowDelegate)
    {
        RSG.IPromise promise;
        
        if (!FacebookService.instance.isLoggedIn)
        {
            promise = ShowFacebookPush().Then((acceptFace) => 
                {
                    if (acceptFace)
                    {
                        return loginFlowDelegate.StartGame(SplashScreenSelectedAccount.Facebook, HatchedScene.Home, ShowIntroPrelim);
                    }
                    else
                    {
                        return loginFlowDelegate.PromptForAccount().Then(acct => 
                        {
                            if (acct == SplashScreenSelectedAccount.Facebook) 
                            { 
                                return loginFlowDelegate.StartGame(SplashScreenSelectedAccount.Facebook, HatchedScene.Home, ShowIntroPrelim);
                            }
                            else 
                            { 
                                return loginFlowDelegate.StartGame(SplashScreenSelectedAccount.Default, HatchedScene.None, null); 
                            }
                        });
                    }
                });
        }
        else
        {
			promise = loginFlowDelegate.StartGame (SplashScreenSelectedAccount.Facebook, HatchedScene.Home, ShowIntroPrelim);
        }
        return promise;
    }

    /// <summary>
    /// The promise stays pending until the player taps one of the two options: Facebook login gives
    /// true, plain login gives false.
    /// </summary>
    RSG.IPromise<bool> ShowFacebookPush()
    {
        RSG.Promise<bool> parentPromise = new RSG.Promise<bool>();
        var dialog = DialogManager.ShowDialog<SimpleDialog>();
        dialog.SetMessage(SocialLocalizationSettings.main.requestWaitingDeepLinkMessage, SocialLocalizationSettings.main.requestWaitingDeepLinkTitle);

        dialog.AddOption(SystemLocalizationSettings.main.loginWithFacebookButton, () => parentPromise.Resolve(true));
        dialog.AddOption(SystemLocalizationSettings.main.loginButton, () => parentPromise.Resolve(false));
        return parentPromise;
    }

    /// <summary>
    /// Passed to StartGame as a callback; its promise resolves when the player taps OK.
    /// </summary>
    RSG.IPromise ShowIntroPrelim()
    {
        RSG.Promise parentPromise = new RSG.Promise();
        var dialog = DialogManager.ShowDialog<SimpleDialog>();
        dialog.SetMessage(SocialLocalizationSettings.main.requestWaitingButTutorialFirstDeepLinkMessage, SocialLocalizationSettings.main.requestWaitingDeepLinkTitle);
        
        dialog.AddOption(SystemLocalizationSettings.main.okButton, () => parentPromise.Resolve());
        return parentPromise;
    }
}

using UnityEngine;

/// <summary>
/// Requests page of the social sidebar. The sidebar only shows and hides it (it is the page shown
/// for the Requests tab); the page holds no behaviour of its own.
/// </summary>
public class SocialRequestListDisplay : MonoBehaviour
{
}

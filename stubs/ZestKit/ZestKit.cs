// Stand-in for Prime31 ZestKit (tween library): DailyRewardSlot imports its namespace and starts no tween, so only the kit's manager type is here.
namespace Prime31.ZestKit
{
    public class ZestKit : UnityEngine.MonoBehaviour
    {
    }
}

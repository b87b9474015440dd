/*
 * Holds tuning values for merging items, stored as an asset. The headers group them as particle
 * prefabs, a slide-together phase, gem scaling, a silhouette that expands and fades in then
 * retracts and fades out, a shimmer shader duration, and a flare with its delay and offset.
 * Callers reach the asset through the static instance property, which loads it from Resources by a
 * fixed path. All other values are read-only getters over private serialized fields.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ItemMergeSettings")]
public class ItemMergeSettings : ScriptableObject {
	/// <summary>
	/// Static slot checked by the instance getter before it falls back to loading from Resources.
	/// </summary>
	private static ItemMergeSettings _instance;

	[Header("Fusion - Particles")]
	[SerializeField] private GameObject _fusionParticles;
	[SerializeField] private GameObject _fusionEffectsPrefab;
	[SerializeField] private GameObject _postFusionFlare;
	
	[Header("Sliding Together")]
	[SerializeField] private float _slideDuration = 0.25f;
	[SerializeField] private float _emphasisSlideDuration = 1f;

	[Header("Fusion - Gem Scaling")]
	[SerializeField] private float _gemScalingDuration = 1f;
	/// <summary>
	/// The default curve is flat at 1 from time 0 to 1, so the gem keeps its scale until the curve
	/// is edited.
	/// </summary>
	[SerializeField] private AnimationCurve _gemScalingCurve = AnimationCurve.Linear(0, 1, 1, 1);

	[Header("Fusion - Silhouette Expands Outwards")]
	[SerializeField] private float _delayBeforeSilhouette = 0.5f;
	/// <summary>
	/// By default the silhouette doubles in x and y, and z stays at 1.
	/// </summary>
	[SerializeField] private Vector3 _fusionExpandScale = new Vector3(2f, 2f, 1f);
	[SerializeField] private float _fusionExpandDuration = 0.25f;
	[SerializeField] private AnimationCurve _fusionExpandEasing = AnimationCurve.Linear(0, 0, 1, 1);
	[SerializeField] private AnimationCurve _fusionFadeInEasing = AnimationCurve.Linear(0, 0, 1, 1);
	
	[Header("Fusion - Silhouette Retracts Back In")]
	[SerializeField] private float _fusionRetractDuration = 0.25f;
	[SerializeField] private AnimationCurve _fusionRetractEasing = AnimationCurve.Linear(0, 0, 1, 1);
	[SerializeField] private AnimationCurve _fusionFadeOutEasing = AnimationCurve.Linear(0, 0, 1, 1);

	[Header("Fusion - Shimmer Shader")]
	[SerializeField] private float _shimmerDuration = 1f;

	[Header("Fusion - Shimmer Flare")]
	[SerializeField] private float _delayBeforeShimmerAndFlare = 0.25f;
	/// <summary>
	/// Defaults to the zero vector when the asset does not set it.
	/// </summary>
	[SerializeField] private Vector3 _postFlareOffset;


	#region Field Access

	public static ItemMergeSettings instance {
		// When the static field is null, this loads the asset at this Resources path;
		// Resources.Load returns null if no asset of this type is there.
		get { return _instance ?? Resources.Load<ItemMergeSettings>("Data/Common/Settings/ItemMergeSettings"); }
	}
	
	public float slideDuration { get { return _slideDuration; } }
	public float emphasisSlideDuration { get { return _emphasisSlideDuration; } }
	
	public float gemScalingDuration { get { return _gemScalingDuration; } }
	public AnimationCurve gemScalingCurve { get { return _gemScalingCurve; } }
	
	public float delayBeforeSilhouette { get { return _delayBeforeSilhouette; } }
	public Vector3 fusionExpandScale { get { return _fusionExpandScale; } }
	public float fusionExpandDuration { get { return _fusionExpandDuration; } }
	public AnimationCurve fusionExpandEasing { get { return _fusionExpandEasing; } }
	public AnimationCurve fusionFadeInEasing { get { return _fusionFadeInEasing; } }
	
	public float fusionRetractDuration { get { return _fusionRetractDuration; } }
	public AnimationCurve fusionRetractEasing { get { return _fusionRetractEasing; } }
	public AnimationCurve fusionFadeOutEasing { get { return _fusionFadeOutEasing; } }
	
	public GameObject fusionParticles { get { return _fusionParticles; } }
	public GameObject fusionEffectsPrefab { get { return _fusionEffectsPrefab; } }
	
	public float shimmerDuration { get { return _shimmerDuration; } }
	
	public float delayBeforeShimmerAndFlare { get { return _delayBeforeShimmerAndFlare; } }
	public GameObject postFusionFlare { get { return _postFusionFlare; } }
	public Vector3 postFlareOffset { get { return _postFlareOffset; } }
	
	#endregion
}

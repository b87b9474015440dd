/*
 * Extends the UI Image to pass shimmer parameters into its material. Each property setter marks
 * the material dirty only when the value actually changes. The UI system then calls
 * GetModifiedMaterial, which clones the base material and writes the sprite's texture rectangle
 * and the shimmer values into shader properties.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShimmerImage : Image {
	/// <summary>
	/// Range limits apply in the inspector only; the setters accept any value.
	/// </summary>
	[Range(-1, 1)]
	[Space]
	[SerializeField] private float _shimmerLocation;
	public float shimmerLocation  {
		get { return _shimmerLocation; }
		set { if (value != _shimmerLocation) {
				_shimmerLocation = value; 					
				this.SetMaterialDirty(); }}}
		
	[Range(0, 1)]
	[Space]
	[SerializeField] private float _shimmerIntensity = 0.5f;
	public float shimmerIntensity {  
		get { return _shimmerIntensity; }
		set { if (value != _shimmerIntensity) {
				_shimmerIntensity = value; 					
				this.SetMaterialDirty(); }}}

	[SerializeField][Range(0, 2)] private float _shimmerWidth;
	public float shimmerWidth {  
		get { return _shimmerWidth; }
		set { if (value != _shimmerWidth) {
				_shimmerWidth = value; 
				this.SetMaterialDirty(); }}}
		
	[SerializeField][Range(0, 2)] private float _shimmerFalloffWidth;
	public float shimmerFalloffWidth {  
		get { return _shimmerFalloffWidth; }
		set { if (value != _shimmerFalloffWidth) {
				_shimmerFalloffWidth = value; 
				this.SetMaterialDirty(); }}}
	
	[SerializeField][Range(0, 1)] private float _shimmerAngleX;
	public float shimmerAngleX {
		get { return _shimmerAngleX; } 
		set { if (value != _shimmerAngleX) {
				_shimmerAngleX = value; 
				this.SetMaterialDirty(); }}}
		
	[SerializeField][Range(0, 1)] private float _shimmerAngleY;
	public float shimmerAngleY {  
		get { return _shimmerAngleY; }
		set { if (value != _shimmerAngleY) {
				_shimmerAngleY = value; 
				this.SetMaterialDirty(); }}}	
	
    /// <summary>
    /// Converts the sprite's pixel rect within its texture to 0–1 coordinates as (minX, minY, maxX,
    /// maxY); a rect spanning 256..512 by 0..128 in a 1024x512 texture gives (0.25, 0, 0.5, 0.25).
    /// Without a sprite it returns all zeros.
    /// </summary>
    private Vector4 CalculateSpriteRect() {
        return
            this.sprite != null
                ? new Vector4(
                    this.sprite.textureRect.min.x / this.sprite.texture.width,
                    this.sprite.textureRect.min.y / this.sprite.texture.height,
                    this.sprite.textureRect.max.x / this.sprite.texture.width,
                    this.sprite.textureRect.max.y / this.sprite.texture.height)
                : Vector4.zero;
    }

    /// <summary>
    /// Holds the latest clone so the next rebuild can destroy it instead of piling up copies.
    /// </summary>
    private Material _modifiedMaterial;

    public override Material GetModifiedMaterial(Material baseMaterial) {
        if (_modifiedMaterial != null) {
            // Destroy is not allowed outside play mode, so the editor path uses DestroyImmediate.
            if (Application.isPlaying) Destroy(_modifiedMaterial);
            else DestroyImmediate(_modifiedMaterial);
        }
        Material mat = GameObject.Instantiate(base.GetModifiedMaterial(baseMaterial));
        _modifiedMaterial = mat;
		
        // Shader property names say "Shine" where the fields say "shimmer".
        mat.SetVector("_Rect", CalculateSpriteRect());
        mat.SetFloat("_ShineLocation", _shimmerLocation);
        mat.SetFloat("_ShineIntensity", _shimmerIntensity);
        mat.SetFloat("_ShineWidth", _shimmerWidth);
        mat.SetFloat("_ShineFalloffWidth", _shimmerFalloffWidth);
        mat.SetFloat("_ShineAngleX", _shimmerAngleX);
        mat.SetFloat("_ShineAngleY", _shimmerAngleY);

        return mat;
    }
}

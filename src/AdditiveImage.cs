/*
 * A UI Image that renders with its own copy of the material carrying an extra "_AdditiveColor"
 * shader value. Setting additiveColor marks the material dirty, so the UI rebuild calls
 * GetModifiedMaterial again, which clones the base result, applies the color and destroys the
 * previous clone; OnDestroy releases the last clone.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdditiveImage : Image
{
    [SerializeField]
    private Color _additiveColor;

    private Material _modifiedMaterial;

    public Color additiveColor
    {
        get
        {
            return _additiveColor;
        }
        set
        {
            // Skipping equal values avoids a needless material rebuild and clone.
            if (value == _additiveColor)
                return;
            _additiveColor = value;
            SetMaterialDirty();
        }
    }

    public override Material GetModifiedMaterial(Material baseMaterial)
    {
        var material = Instantiate(base.GetModifiedMaterial(baseMaterial));
        material.SetColor("_AdditiveColor", _additiveColor);
        if (_modifiedMaterial != null)
            DestroyMaterial(_modifiedMaterial);
        _modifiedMaterial = material;
        return material;
    }

    protected override void OnDestroy()
    {
        if (_modifiedMaterial != null)
            DestroyMaterial(_modifiedMaterial);
        _modifiedMaterial = null;
        base.OnDestroy();
    }

    private static void DestroyMaterial(Material material)
    {
        // Destroy is deferred and meant for play mode, so edit-mode calls use DestroyImmediate.
        if (Application.isPlaying)
            Destroy(material);
        else
            DestroyImmediate(material);
    }
}

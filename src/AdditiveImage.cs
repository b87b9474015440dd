using UnityEngine;
using UnityEngine.UI;

public class AdditiveImage : Image
{
    [SerializeField]
    private Color _additiveColor;

    public Color additiveColor
    {
        get
        {
            return _additiveColor;
        }
        set
        {
            // Returning on an equal value avoids a material rebuild.
            if (value == _additiveColor)
                return;
            _additiveColor = value;
            SetMaterialDirty();
        }
    }

    public override Material GetModifiedMaterial(Material baseMaterial)
    {
        // A new material is created on every rebuild so that each image gets its own
        // _AdditiveColor value.
        var material = Instantiate(base.GetModifiedMaterial(baseMaterial));
        material.SetColor("_AdditiveColor", _additiveColor);
        return material;
    }
}

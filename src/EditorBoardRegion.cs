/*
 * Board cell component that copies color, index and region type from an EditorRegionDisplay on
 * Initialize, then exposes index and type read-only.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorBoardRegion : MonoBehaviour
{
    [SerializeField]
    private Image _image;

    private RegionType _type;
    /// <summary>
    /// Stays -1 until Initialize runs.
    /// </summary>
    private int _index = -1;


    public int index { get { return _index; } }
    public RegionType type { get { return _type; } }


    public void Initialize(EditorRegionDisplay region)
    {
        _image.color = region.color;
        _index = region.index;
        _type = region.type;
    }
}

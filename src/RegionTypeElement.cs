/*
 * Drop-down entry that stores a RegionType and shows its ToString text as its label.
 */
using UnityEngine;

public class RegionTypeElement : DropDownElement
{
	private RegionType _regionType;
	public RegionType regionType {get{return _regionType;}}
	
	public void Initialize(RegionType regionType)
	{
		_regionType = regionType;
		SetLabel(_regionType.ToString());
	}
}

using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// The packs offered in the store, loaded from JSON content through StoreSettings:
/// {"_packs":[StorePack, ...]}.
/// </summary>
public class StoreData : ScriptableObject, IEnumerable<StorePack>
{
    [SerializeField] private List<StorePack> _packs;

    public ReadOnlyCollection<StorePack> packs { get { return _packs.AsReadOnly(); } }

    public IEnumerator<StorePack> GetEnumerator()
    {
        return _packs.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}

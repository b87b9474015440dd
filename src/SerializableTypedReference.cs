using System;
using System.Text;
using UnityEngine;

/// <summary>
/// Holds a value of any serializable class together with its type, so JsonUtility can store
/// polymorphic values (store items, level regions, currencies). In JSON it is
/// {"_type":"PowerupItem","_json":"{...the value's own JSON...}"}; a null value has an empty type.
/// </summary>
[Serializable]
public class SerializableTypedReference : ISerializationCallbackReceiver
{
    /// <summary>
    /// Set by JSONStoreService while it reads or writes a save, so the embedded JSON gets the same
    /// [SerializedName] short keys as the rest of the save; null for content data.
    /// </summary>
    public static SaveFormat _saveFormat;

    [SerializeField]
    private string _type;

    [SerializeField]
    private string _json;

    private object _value;

    public SerializableTypedReference()
    {
    }

    public SerializableTypedReference(object value)
    {
        SetValue(value);
    }

    public T GetValue<T>()
    {
        return (T)_value;
    }

    public void SetValue(object value)
    {
        _value = value;
    }

    #region ISerializationCallbackReceiver Implementation

    public void OnBeforeSerialize()
    {
        if (_value == null)
        {
            _type = string.Empty;
            _json = string.Empty;
            return;
        }

        Type type = _value.GetType();
        StringBuilder json = new StringBuilder(JsonUtility.ToJson(_value));
        if (_saveFormat != null)
            JSONCompressor.OptimizeJSON(_saveFormat, type, json, false);

        // FullName finds the type again with Type.GetType, as the stored types live in this
        // assembly.
        _type = type.FullName;
        _json = json.ToString();
    }

    public void OnAfterDeserialize()
    {
        if (string.IsNullOrEmpty(_type))
        {
            _value = null;
            return;
        }

        Type type = Type.GetType(_type, true);
        StringBuilder json = new StringBuilder(_json ?? string.Empty);
        if (_saveFormat != null)
            JSONCompressor.RestoreJSON(_saveFormat, type, json, false);

        _value = JsonUtility.FromJson(json.ToString(), type);
    }

    #endregion
}

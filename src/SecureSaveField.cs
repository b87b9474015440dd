using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// A value kept in PlayerPrefs with a hash beside it, so a value edited outside the game is noticed
/// and dropped for the default. Changes are held until SecureSaveManager saves the dirty fields.
/// </summary>
public class SecureSaveField
{
    private const string HashKeySuffix = "_hash";

    private string _key;
    private string _value;
    private bool _isDirty;

    public SecureSaveField(string key, string defaultValue = "")
    {
        _key = key;

        string stored = PlayerPrefs.GetString(_key, null);
        _value = stored != null && PlayerPrefs.GetString(_key + HashKeySuffix) == GetHash(stored) ? stored : defaultValue;
    }

    public string value
    {
        get { return _value; }
        set
        {
            if (_value == value)
                return;

            _value = value;
            _isDirty = true;
        }
    }

    public bool isDirty { get { return _isDirty; } }

    /// <summary>
    /// Writes the value and its hash to PlayerPrefs; the caller commits PlayerPrefs.
    /// </summary>
    public void Save()
    {
        PlayerPrefs.SetString(_key, _value);
        PlayerPrefs.SetString(_key + HashKeySuffix, GetHash(_value));
        _isDirty = false;
    }

    private string GetHash(string value)
    {
        using (SHA256 sha = SHA256.Create())
            return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(_key + ":" + value)));
    }
}

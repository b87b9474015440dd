/*
 * Keeps a list of registered save fields and, when Main raises its pause or quit event, saves each
 * dirty one and then commits PlayerPrefs once.
 */
using UnityEngine;

/// <summary>
/// 保存管理器
/// </summary>
public class SecureSaveManager : MonoBehaviour {

    /// <summary>
    /// Set in OnEnable, so it refers to the most recently enabled manager and stays null until one
    /// is enabled.
    /// </summary>
    private static SecureSaveManager _instance;

    private System.Collections.Generic.List<SecureSaveField> _fields = new System.Collections.Generic.List<SecureSaveField>();

    public static SecureSaveManager instance {
        get { return _instance; }
    }

    private void OnEnable() {
        _instance = this;
        Main.onApplicatePause += OnApplicationPaused;
        Main.onApplicateQuit += OnApplicationClosed;
    }

    private void OnApplicationPaused(object sender, System.EventArgs e) {
        SaveAll();
    }

    private void OnApplicationClosed(object sender, System.EventArgs e) {
        SaveAll();
    }
   

    public void AddField(SecureSaveField field) {
        _fields.Add(field);
    }

    public void RemoveField(SecureSaveField field) {
        _fields.Remove(field);
    }

    /// <summary>
    /// PlayerPrefs.Save runs only if at least one field was dirty, so three clean fields cause no
    /// write at all.
    /// </summary>
    public void SaveAll(bool flush = true) {
        bool saved = false;
        for (int i = 0; i < _fields.Count; i++) {
            if (_fields[i].isDirty) {
                saved = true;
                _fields[i].Save();
            }
        }

        if (saved) {
            PlayerPrefs.Save();
        }
    }
}

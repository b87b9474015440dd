/*
 * Maps each mechanic type to an intro goal's sprite and localized text, with one auto-close delay
 * in seconds shared by all of them.
 */
using System.Collections.Generic;
using System.Linq;
using SoltaVex.Services.Localization;
using UnityEngine;

[CreateAssetMenu]
public class IntroGoalSettings : ScriptableObject
{
    public float secondsBeforeAutoClose {
        get { return _secondsBeforeAutoClose; }
    }

    [SerializeField] private List<IntroGoalData> _settings = default(List<IntroGoalData>);
    [SerializeField] private float _secondsBeforeAutoClose = 5f;

    /// <summary>
    /// Returns the first entry whose type matches, so any later entries of the same type are
    /// ignored; it returns null when none match.
    /// </summary>
    public IntroGoalData GetSetting(MechanicType type)
    {
        return _settings.FirstOrDefault(data => data.type == type);
    }
    
    [System.Serializable]
    public class IntroGoalData
    {
        public MechanicType type {
            get { return _type; }
        }

        public Sprite sprite {
            get { return _sprite; }
        }

        public string text {
            // The localizable text goes through its explicit string conversion on every read.
            get { return (string)_text;}
        }

        [SerializeField] private MechanicType _type = default(MechanicType);
        [SerializeField] private Sprite _sprite = default(Sprite);
        [SerializeField] private LocalizableString _text = default(LocalizableString);
    }
}

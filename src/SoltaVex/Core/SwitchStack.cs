using UnityEngine;

namespace SoltaVex.Core
{
    /// <summary>
    /// Two stacks of objects shown in turn: the on objects while isOn, the off objects otherwise.
    /// onSwitched fires when the value changes.
    /// </summary>
    public class SwitchStack : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] _onObjects = new GameObject[0];
        [SerializeField]
        private GameObject[] _offObjects = new GameObject[0];
        [SerializeField]
        private bool _isOn;

        public event SwitchStackSwitched onSwitched;

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                bool changed = _isOn != value;
                _isOn = value;
                UpdateObjects();
                if (changed && onSwitched != null)
                {
                    onSwitched(this, value);
                }
            }
        }

        private void Awake()
        {
            UpdateObjects();
        }

        private void UpdateObjects()
        {
            for (int i = 0; i < _onObjects.Length; i++)
            {
                _onObjects[i].SetActive(_isOn);
            }
            for (int i = 0; i < _offObjects.Length; i++)
            {
                _offObjects[i].SetActive(!_isOn);
            }
        }
    }
}

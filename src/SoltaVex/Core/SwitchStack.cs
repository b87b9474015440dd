/*
 * Keeps two groups of scene objects opposite to each other: Awake and every set of isOn activate
 * one group and deactivate the other, so the serialized _isOn picks the group shown when the
 * object loads.
 */
using UnityEngine;

namespace SoltaVex.Core
{
    /// <summary>
    /// Two stacks of objects shown in turn: the on objects while isOn, the off objects otherwise.
    /// </summary>
    public class SwitchStack : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] _onObjects = new GameObject[0];
        [SerializeField]
        private GameObject[] _offObjects = new GameObject[0];
        [SerializeField]
        private bool _isOn;

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                // Each set reapplies both arrays, even when the value does not change.
                _isOn = value;
                UpdateObjects();
            }
        }

        private void Awake()
        {
            UpdateObjects();
        }

        private void UpdateObjects()
        {
            // A null entry in either array throws here and leaves the later entries unchanged.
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

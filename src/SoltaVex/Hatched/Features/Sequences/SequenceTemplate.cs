using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace SoltaVex.Hatched.Features.Sequences
{
    /// <summary>
    /// Sits on a scene template prefab: the named slots that characters are placed in, each with its
    /// speech bubble, and the named shots (rects under the scene root) that the camera moves to.
    /// </summary>
    public class SequenceTemplate : MonoBehaviour
    {
        [Serializable]
        public class Slot
        {
            [SerializeField] string _name;
            [SerializeField] Transform _gameObjectRoot;
            [SerializeField] bool _flipped;
            [SerializeField] GameObject _bubble;
            [SerializeField] TextMeshProUGUI _text;

            public string name { get { return _name; } }
            public Transform gameObjectRoot { get { return _gameObjectRoot; } }
            /// <summary>
            /// True when the slot is authored facing the other way.
            /// </summary>
            public bool flipped { get { return _flipped; } }
            public GameObject bubble { get { return _bubble; } }
            public TextMeshProUGUI text { get { return _text; } }

            /// <summary>
            /// The character placed in this slot at play time; not serialized.
            /// </summary>
            public GameObject addedGameObject { get; set; }
        }

        [SerializeField] GameObject _sceneRoot;
        [SerializeField] List<Slot> _slots = new List<Slot>();
        [SerializeField] List<RectTransform> _shots = new List<RectTransform>();

        public GameObject sceneRoot { get { return _sceneRoot; } }

        /// <summary>
        /// A new template starts with every speech bubble hidden.
        /// </summary>
        public void Initialize()
        {
            foreach (var slot in _slots)
            {
                SetDialogueForSlot(slot.name, null);
            }
        }

        public Slot GetSlot(string slotName)
        {
            return _slots.First(x => x.name == slotName);
        }

        /// <summary>
        /// Shows the slot's bubble with the text; null hides the bubble and clears it.
        /// </summary>
        public void SetDialogueForSlot(string slotName, string text)
        {
            var slot = GetSlot(slotName);
            slot.text.text = text ?? string.Empty;
            slot.bubble.SetActive(text != null);
        }

        public GameObject LookupShot(string shot)
        {
            return _shots.First(x => x.name == shot).gameObject;
        }
    }
}

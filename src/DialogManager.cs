/*
 * Keeps a registry of dialog prefabs and shows them by name or by component type, parenting each
 * instance under a holder chosen by its scale mode. Modal dialogs are tracked in show order and
 * placed in LayerManager so the blocker canvas sits between the newest modal and all older ones.
 * Each frame, Update drops destroyed modals, reorders the rest, routes the back key, and shows the
 * blocker only while modals exist. Objects attached to a dialog move with it on each reorder, and
 * pinned elements are lifted above the blocker. Static members read _instance, which is set in
 * Awake, so this component must have awoken before any of them is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class DialogManager : MonoBehaviour
{
    private static DialogManager _instance;
    /// <summary>
    /// Update raises this on the back key only when no modal is open and the load screen isn't
    /// visible; while a modal is open, the key goes to the newest modal instead.
    /// </summary>
    public static Action onBackButtonPressed;

    public static DialogManager instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// One registered prefab. name is the key for ShowDialog(string), isModal decides whether the
    /// instance is tracked and layered, and scaleMode picks the holder, defaulting to the
    /// height-matching one.
    /// </summary>
    [Serializable]
    private class DialogLookupEntry
    {
        [SerializeField] public string name;
        [SerializeField] public GameObject prefab;
        [SerializeField] public bool isModal;
        [SerializeField] public CanvasScaleMode scaleMode = CanvasScaleMode.MatchHeight;
    }

    public enum CanvasScaleMode
    {
        MatchWidth,
        MatchHeight,
    };

    /// <summary>
    /// Objects kept in layer order beside a dialog, split by whether they lay before or after it
    /// when attached; ReinsertDialog moves them along with the dialog.
    /// </summary>
    private class DialogAttachmentList
    {
        public List<GameObject> objectsBefore = new List<GameObject>();
        public List<GameObject> objectsAfter = new List<GameObject>();

        public bool Any()
        {
            return objectsBefore.Any() || objectsAfter.Any();
        }
    }

    [SerializeField] private List<DialogLookupEntry> _dialogTypes;
    [SerializeField, SortingLayer] private SortingLayerSetting _dialogSortingLayer;
    [SerializeField] private RectTransform _dialogHolderMatchWidth;
    [SerializeField] private RectTransform _dialogHolderMatchHeight;
    [SerializeField] private Canvas _modalBlockerCanvas;
    [SerializeField] private Image _modalBlockerImage;
    private const int _defaultSortOrder = 10;
    /// <summary>
    /// Built from _dialogTypes on the first name lookup and never rebuilt, so later changes to
    /// _dialogTypes aren't seen.
    /// </summary>
    private Dictionary<string, DialogLookupEntry> _dialogsLookupCache = null;
    /// <summary>
    /// The blocker image's authored color, captured in Start; Update swaps in clear while dimming
    /// is off.
    /// </summary>
    private Color _dimmedModalColor;
    private bool _modalDimScreen = true;

    public GameObject modalBlockerGameObject
    {
        get
        {
            return _modalBlockerCanvas.gameObject;
        }
    }

    /// <summary>
    /// Modal dialogs in show order, newest last. Entries read as null once destroyed and are
    /// dropped in the next Update.
    /// </summary>
    private List<GameObject> _activeModalDialogs = new List<GameObject>();

    public static bool isShowingModalDialog
    {
        get
        {
            return _instance._activeModalDialogs.Count > 0;
        }
    }

    public static bool modalDimScreen
    {
        get
        {
            return _instance._modalDimScreen;
        }
        set
        {
            _instance._modalDimScreen = value;
        }
    }

    /// <summary>
    /// Entries are created by AttachToDialog and DetachFromDialog and are never removed here.
    /// </summary>
    private Dictionary<GameObject, DialogAttachmentList> _dialogAttachments = new Dictionary<GameObject, DialogAttachmentList>();

    /// <summary>
    /// Starts at the default and is never raised, so it always reads 10.
    /// </summary>
    private int _highestSortOrder = _defaultSortOrder;

    public int highestSortOrder
    {
        get
        {
            return _highestSortOrder;
        }
    }

    /// <summary>
    /// Camera of the blocker canvas, which pinned elements borrow while pinned.
    /// </summary>
    public Camera canvasCamera
    {
        get
        {
            return _modalBlockerCanvas.worldCamera;
        }
    }

    private static RectTransform GetContainer(CanvasScaleMode scaling)
    {
        return scaling == CanvasScaleMode.MatchWidth ? _instance._dialogHolderMatchWidth : _instance._dialogHolderMatchHeight;
    }

    /// <summary>
    /// Returns the earliest-shown live modal whose object has a T component, or null if there is
    /// none.
    /// </summary>
    public static GameObject GetModalDialog<T>() where T : Component
    {
        return _instance._activeModalDialogs.FirstOrDefault(x => x != null && x.GetComponent<T>() != null);
    }

    public static bool HasModalDialog<T>() where T : Component
    {
        return _instance._activeModalDialogs.Any(x => x != null && x.GetComponent<T>() != null);
    }

    private static GameObject InstantiateDialog(DialogLookupEntry dialogLookup)
    {
        var dialogObj = Object.Instantiate(dialogLookup.prefab);
        // Parenting with worldPositionStays false keeps the prefab's local layout relative to the
        // holder.
        dialogObj.transform.SetParent(GetContainer(dialogLookup.scaleMode), false);

        // Non-modal dialogs are only parented; they stay out of _activeModalDialogs and the layer
        // reorder.
        if (dialogLookup.isModal)
        {
            _instance._activeModalDialogs.Add(dialogObj);
            LayerManager.instance.AddObject(dialogObj, _instance._dialogSortingLayer.id, false);
            _instance.ReorderDialogs();
        }
        PlaySoundButtonHelper.AttachDefaultButtonSounds(dialogObj);

        return dialogObj;
    }

    public static GameObject ShowDialog(string name)
    {
        // Throws KeyNotFoundException for an unregistered name; duplicate names make the first
        // lookup throw while the dictionary is built.
        var dialogLookup = _instance._dialogsLookup[name];

        return InstantiateDialog(dialogLookup);
    }

    public static T ShowDialog<T>() where T : Component
    {
        DialogLookupEntry dialogLookup;
        try
        {
            // Matches on the exact runtime type, so a prefab holding only a subclass of T doesn't
            // count. Single throws for zero or several matches, and that is rethrown with a
            // clearer message. For example, two prefabs that both hold GetItemDialog make this
            // fail, even though either would work alone.
            dialogLookup = _instance._dialogTypes.Where(dialogType =>
            {
                var component = dialogType.prefab.GetComponent<T>();
                return component != null && component.GetType() == typeof(T);
            }).Single();
        }
        catch(InvalidOperationException)
        {
            throw new InvalidOperationException("There are either no dialogs registered of type " + typeof(T).Name + " or there is more than one. Ensure there is exactly one registered to perform a type lookup.");
        }

        return InstantiateDialog(dialogLookup).GetComponent<T>();
    }

    private Dictionary<string, DialogLookupEntry> _dialogsLookup
    {
        get
        {
            return _dialogsLookupCache ?? (_dialogsLookupCache = _dialogTypes.ToDictionary(x => x.name, x => x));
        }
    }

    private void Awake()
    {
        _instance = this;
    }

    private void Start()
    {
        LayerManager.instance.AddObject(modalBlockerGameObject, _dialogSortingLayer.id, true);
        _dimmedModalColor = _modalBlockerImage.color;
    }

    private void Update()
    {
        var hitBackButton = Input.GetKeyDown(KeyCode.Escape);
        if (_activeModalDialogs.Count > 0)
        {
            if (hitBackButton)
            {
            	// Only the newest modal receives the back key. Older modals under the blocker
            	// don't receive it, and the global handler isn't raised while any modal is open.
            	var lastDialogObj = _activeModalDialogs.Last();
            	if (lastDialogObj != null)
            	{
        
            		var receiver = lastDialogObj.GetComponent<IBackButtonReceiver>();
            		if (receiver != null)
            		{
        
            			receiver.OnBackButtonPressed();
            		}
            	}
                
            }

            List<GameObject> removeCandidates = null;
            for (var i = 0; i < _activeModalDialogs.Count; i++)
            {
                // Destroyed Unity objects compare equal to null, so this finds modals destroyed
                // since the last frame. They are collected first and removed after the loop,
                // because removing them inside it would shift the indices being walked.
                if (_activeModalDialogs[i] == null)
                {
                    LayerManager.instance.RemoveObject(_activeModalDialogs[i]);
                    removeCandidates = removeCandidates ?? new List<GameObject>();
                    removeCandidates.Add(_activeModalDialogs[i]);
                }
            }

            if(removeCandidates != null)
            {
                for (var i = 0; i < removeCandidates.Count; i++)
                {
                    _activeModalDialogs.Remove(removeCandidates[i]);
                }

                // Reordering after removal puts the blocker back under whichever modal is now
                // newest.
                ReorderDialogs();
            }
        }
        else if (hitBackButton && !Main.instance.isLoadScreenVisible)
        {
            if (onBackButtonPressed != null)
            {
                onBackButtonPressed();
            }
        }

        // The blocker is active only while a modal exists, so it never shows over plain screens.
        _modalBlockerCanvas.gameObject.SetActive(_activeModalDialogs.Count > 0);

        _modalBlockerImage.color = _modalDimScreen ? _dimmedModalColor : Color.clear;
    }

    /// <summary>
    /// For example, with modals A, B and C (C newest), C goes after the blocker, then B goes before
    /// the blocker and A before B, giving A, B, blocker, C. A single modal just goes after the
    /// blocker, and an empty list leaves the layers untouched.
    /// </summary>
    private void ReorderDialogs()
    {
        if (_activeModalDialogs.Count == 0)
        {
            return;
        }

        var referenceObj = _activeModalDialogs[_activeModalDialogs.Count - 1];
        ReinsertDialog(referenceObj, modalBlockerGameObject, true);
        referenceObj = modalBlockerGameObject;
        for (var i = _activeModalDialogs.Count - 2; i >= 0; --i)
        {
            ReinsertDialog(_activeModalDialogs[i], referenceObj, false);
            referenceObj = _activeModalDialogs[i];
        }

        LayerManager.instance.UpdateLayer(modalBlockerGameObject);
    }

    private void ReinsertDialog(GameObject dialog, GameObject referenceObject, bool after)
    {
        DialogAttachmentList attachmentList;
        // A dialog with no attachments leaves attachmentList null, so only the dialog itself
        // moves.
        _dialogAttachments.TryGetValue(dialog, out attachmentList);
        if (after)
        {
            LayerManager.instance.InsertAfter(referenceObject, dialog);
        }
        else
        {
            LayerManager.instance.InsertBefore(dialog, referenceObject);
        }

        if (attachmentList != null)
        {
            // objectsBefore is walked forward and objectsAfter backward; when each insert lands
            // right beside the dialog, both lists keep their stored order around it.
            foreach (var attachedObject in attachmentList.objectsBefore)
            {
                LayerManager.instance.InsertBefore(attachedObject, dialog);
            }
            for (var i = attachmentList.objectsAfter.Count - 1; i >= 0; --i)
            {
                LayerManager.instance.InsertAfter(dialog, attachmentList.objectsAfter[i]);
            }
        }
    }

    public void AttachToDialog(GameObject attaching, GameObject toDialog)
    {
        DialogAttachmentList attachmentList;
        if (!_dialogAttachments.TryGetValue(toDialog, out attachmentList))
        {
            attachmentList = new DialogAttachmentList();
            _dialogAttachments.Add(toDialog, attachmentList);
        }

        // The side is chosen by where the attaching object sits in the layers right now. FindIndex
        // gives the first stored object not before it, so the list stays in layer order, and -1
        // means every stored object is before it, so it is appended. Example: with [a, b] and
        // attaching between them, index is 1, giving [a, attaching, b].
        List<GameObject> target = LayerManager.instance.IsBefore(attaching, toDialog) ? attachmentList.objectsBefore : attachmentList.objectsAfter;
        var index = target.FindIndex(x => !LayerManager.instance.IsBefore(x, attaching));
        if (index == -1)
        {
            index = target.Count;
        }
        target.Insert(index, attaching);
    }

    /// <summary>
    /// Removes the object from both sides, since the side isn't recorded; an object that was never
    /// attached is simply not found.
    /// </summary>
    public void DetachFromDialog(GameObject attached, GameObject fromDialog)
    {
        DialogAttachmentList attachmentList;
        if (!_dialogAttachments.TryGetValue(fromDialog, out attachmentList))
        {
            attachmentList = new DialogAttachmentList();
            _dialogAttachments.Add(fromDialog, attachmentList);
        }

        attachmentList.objectsAfter.Remove(attached);
        attachmentList.objectsBefore.Remove(attached);
    }

    private class PinnedElement
    {
        public LayerSortingHelper element;
        public Camera originalCamera;
        public bool wasLayerManaged;
    }

    private List<PinnedElement> _pinnedElements = new List<PinnedElement>();

    /// <summary>
    /// Calling this again for an already pinned element does nothing. The element needs a Canvas
    /// and a GraphicRaycaster. Its original camera and whether LayerManager already managed it are
    /// saved so Unpin can restore both. Its canvas then takes the blocker's camera, its raycaster
    /// is turned off so it takes no UI clicks, and it is placed after the blocker.
    /// </summary>
    public static void PinElementAboveUI(LayerSortingHelper pinned)
    {
        var pinnedElement = _instance._pinnedElements.Where(x => x.element == pinned).SingleOrDefault();
        if (pinnedElement == null)
        {
            pinnedElement = new PinnedElement { element = pinned };
            pinnedElement.wasLayerManaged = LayerManager.instance.GetIsManaged(pinned.gameObject);
            pinnedElement.originalCamera = pinned.GetComponent<Canvas>().worldCamera;
            _instance._pinnedElements.Add(pinnedElement);

            pinned.GetComponent<Canvas>().worldCamera = instance.canvasCamera;
            pinned.GetComponent<GraphicRaycaster>().enabled = false;

            LayerManager.instance.InsertAfter(instance.modalBlockerGameObject, pinned.gameObject, true);
        }
    }

    /// <summary>
    /// Reverses a pin: the camera and raycaster are restored and the element goes back before the
    /// blocker. If LayerManager didn't manage it before pinning, it is released. Unpinning an
    /// element that isn't pinned does nothing.
    /// </summary>
    public static void UnpinElementAboveUI(LayerSortingHelper pinned)
    {
        var pinnedElement = _instance._pinnedElements.Where(x => x.element == pinned).SingleOrDefault();
        if (pinnedElement != null)
        {
            pinned.GetComponent<Canvas>().worldCamera = pinnedElement.originalCamera;
            pinned.GetComponent<GraphicRaycaster>().enabled = true;

            LayerManager.instance.InsertBefore(pinned.gameObject, _instance.modalBlockerGameObject, true);
            if (!pinnedElement.wasLayerManaged)
            {
                LayerManager.instance.RemoveObject(pinned.gameObject);
            }

            _instance._pinnedElements.Remove(pinnedElement);
        }
    }
}

/*
 * Builds the intro goal screen once, on Start. It reads the make-item objectives and the current
 * one from the scene's GameController and lays out one gem display per objective with arrows
 * between them. Each display gets its sprite, completion, highlight and opacity through
 * IntroFTUEGemDisplay.Initialize, and gems after the current one are dimmed. It then waits for a
 * click and destroys itself; with no current objective it is destroyed at once, showing nothing.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IntroFTUEGemGoal : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _mainMessage = null;

    [SerializeField, TextArea]
    private string _firstObjectiveMessage = null;

    [SerializeField, TextArea]
    private string _additionalObjectiveMessage = null;

    [SerializeField]
    private Transform _gemContainer = null;

    [SerializeField]
    private GameObject _gemDisplayPrefab = null;

    [SerializeField]
    private GameObject _arrowBetweenGemsPrefab = null;

    [SerializeField]
    private bool _hideGemsBeyondCurrent = false;

    [SerializeField]
    private GameObject _continueObject = null;

    [SerializeField]
    private float _beyondCurrentOpacity = .15f;

    [SerializeField]
    private float _secondsBeforeContinueAppears = 1f;

    private void Start()
    {
        // Run uses the result straight away, so a GameController must exist in the scene when this
        // starts.
        StartCoroutine(Run(FindObjectOfType<GameController>()));
    }

    private IEnumerator Run(GameController gameController)
    {
        var objectives = gameController.GetObjectivesOfType(MechanicType.MakeItem);
        var currentObjective = gameController.GetCurrentObjective(MechanicType.MakeItem);

        if (currentObjective != null)
        {
            // The first objective gets the introductory message and any later one gets the
            // follow-up text; objectives[0] is read only once a current objective exists.
            _mainMessage.text = currentObjective == objectives[0] ? _firstObjectiveMessage : _additionalObjectiveMessage;

            // Turns true right after the current gem is placed, so every later arrow and gem is
            // drawn at _beyondCurrentOpacity. With four objectives and the second current: gem 1
            // and arrow 1 are opaque, gem 2 is highlighted and opaque, and arrow 2, gem 3, arrow 3
            // and gem 4 are dimmed.
            var beyondCurrent = false;
            for (int i = 0; i < objectives.Count; ++i)
            {
                var gemDisplay = Instantiate(_gemDisplayPrefab);
                gemDisplay.transform.SetParent(_gemContainer, worldPositionStays:false);

                var isCurrentObjective = objectives[i] == currentObjective;
                gemDisplay.GetComponent<IntroFTUEGemDisplay>().Initialize(Main.instance.GetItemSpriteSet(objectives[i].detail).normal, objectives[i].isComplete,
                    isCurrentObjective, beyondCurrent ? _beyondCurrentOpacity : 1f);

                if (isCurrentObjective)
                {
                    if (_hideGemsBeyondCurrent)
                    {
                        // Breaking here also skips the arrow after the current gem, so the row
                        // ends on the current objective.
                        break;
                    }

                    beyondCurrent = true;
                }

                // No arrow follows the last gem.
                if (i < objectives.Count - 1)
                {
                    var arrowBetweenGems = Instantiate(_arrowBetweenGemsPrefab);
                    arrowBetweenGems.transform.SetParent(_gemContainer, worldPositionStays:false);
                    arrowBetweenGems.GetComponent<Image>().color = new Color(1f, 1f, 1f, beyondCurrent ? _beyondCurrentOpacity : 1f);
                }
            }

            _continueObject.SetActive(false);
            yield return new WaitForSeconds(_secondsBeforeContinueAppears);

            _continueObject.SetActive(true);
            // Waits for a new press, then for the button to be released, before the screen
            // destroys itself.
            yield return new WaitUntil(() => Input.GetMouseButtonDown(0));
            yield return new WaitWhile(() => Input.GetMouseButton(0));
        }

        Destroy(gameObject);
    }
}

/*
 * Shows the score as text and as a horizontal fill bar with three star thresholds, where the last
 * threshold equals the bar's full length. Initialize stores the thresholds, records the bar's full
 * size and positions the first two stars along it. UpdateScore unlocks stars in order, then either
 * snaps the bar on the first call or tweens it. A tween normally comes with a white-out flash, but
 * when the score first crosses the top threshold it triggers a completion effect instead. The
 * tween and flash coroutines are stored so that a new update stops the running ones before
 * starting its own.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using SoltaVex.Core;
using TMPro;
using System;
using System.Collections.Generic;

public class ScoreDisplay : MonoBehaviour
{
    public Action<int> onStarEarned;

    [SerializeField]
    private RectTransform _progressFillRect;
    [SerializeField]
    private Image _progressFillImage;
    [SerializeField]
    private Sprite _progressFillDefaultSprite;
    [SerializeField]
    private Sprite _progressFillComboSprite;
    [SerializeField]
    private Image _progressFlashImage;
    [SerializeField]
    private TextMeshProUGUI _scoreText;
    [SerializeField]
    private GameObject[] _emptyStars;
    [SerializeField]
    private GameObject[] _filledStars;
    [SerializeField]
    [FormerlySerializedAs("_particleSystems")]
    private List<ParticleSystemEffect> _completionEffectParticleSystems;

    /// <summary>
    /// -1 means no score has been shown yet, which makes the first UpdateScore snap instead of
    /// tween.
    /// </summary>
    private int _currentScore = -1;
    private int[] _starThresholds;

    private Vector2 _progressFillDimensions;

    [SerializeField]
    private Color _clearColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
    [SerializeField]
    private Color _flashColor = Color.white;

    private Coroutine _tweenBarCoroutine;
    private Coroutine _completionFeedbackCoroutine;
    private Coroutine _flashCoroutine;

    public void Initialize(int[] starThresholds) 
    {
        _starThresholds = starThresholds;

        // The full bar size is captured once, and the fill is later computed as a fraction of this
        // width.
        _progressFillDimensions = _progressFillRect.sizeDelta;

        Rect progressFillRect = _progressFillRect.GetWorldRect();

        //position stars
        for (int i = 0; i < 2; i++)
        {
            // Only the first two stars are placed; the third is the bar's end. Example: thresholds
            // 100, 200 and 400 put star 0 at a quarter and star 1 at half of the bar width.
            float percentage = (float)_starThresholds[i] / (float)_starThresholds[2];
            float xCenter = progressFillRect.min.x + (percentage * progressFillRect.width);
            Vector3 pos = new Vector3(xCenter, _emptyStars[i].transform.position.y, 0f);
            _emptyStars[i].transform.position = pos;
            _filledStars[i].transform.position = pos;
        }
    }

    public void ComboModeActivated(bool yes, int comboLevel = 0)
    {
        _progressFillImage.sprite = yes ? _progressFillComboSprite : _progressFillDefaultSprite;
    }

    private void UpdateScorebarFill(float progress)
    {
        // Progress above 1 is clamped so the bar never exceeds its full width; the height is kept.
        _progressFillRect.sizeDelta = new Vector2(_progressFillDimensions.x * Mathf.Min(progress, 1f), _progressFillDimensions.y);
    }

    public void UpdateScore(int score, Vector3 sourcePosition)
    {
        //if any stars need to be activated, do so
        for (int j = 0; j < _starThresholds.Length; j++)
        {
            // Stars unlock in order: already filled stars are skipped, and the loop stops at the
            // first unfilled star whose threshold is not reached.
            if (_filledStars[j].activeSelf == false)
            {
                if (score >= _starThresholds[j])
                {
                    _emptyStars[j].SetActive(false);
                    _filledStars[j].SetActive(true);
                    StartCoroutine(UpdateStarFill(_filledStars[j]));
                    if (onStarEarned != null)
                        onStarEarned(j);
                    AudioManager.instance.PlaySound("lvl_scorebar_star");
                }
                else
                    break;
            }
        }

        //start score fill coroutine
        if (_currentScore != -1)
        {
            // When the top threshold is crossed on this update, the completion effect replaces the
            // white-out flash and runs its own flash when it arrives.
            if(_currentScore < _starThresholds[2] && score >= _starThresholds[2])
            {
                AnimateScore(_currentScore, score, _starThresholds[2], false);
                AnimateCompletionFeedback(sourcePosition);
            }
            else
                AnimateScore(_currentScore, score, _starThresholds[2], true);
        }
        else
        {
            // The first call after Initialize shows the score immediately, without animation.
            _scoreText.text = score.ToString();
            UpdateScorebarFill((float)score / (float)_starThresholds[2]);
        }

        _currentScore = score;
    }

    private System.Collections.IEnumerator UpdateStarFill(GameObject star)
    {
        Animator starAnim = star.GetComponent<Animator>();

        yield return StartCoroutine(starAnim.PlayToCompletion("Fill"));
        // The Animator is disabled once Fill completes, leaving the star in its final pose.
        starAnim.enabled = false;
    }

    private void AnimateScore(int a, int b, int maxScore, bool doWhiteOut)
    {
        // Skips animating while this object is inactive; the caller still stores the new score.
        if (gameObject.activeSelf == false)
            return;
        
        //stop bar tween if there was a previous one going
        if (_tweenBarCoroutine != null)
        {
            StopCoroutine(_tweenBarCoroutine);
        }

        if (_flashCoroutine != null)
        {
            StopCoroutine(_flashCoroutine);
        }

        // Duration scales with the share of the bar covered, with a minimum. Example: going from
        // 100 to 300 of 400 with entireBarFillSeconds 2 gives 1 s, unless the minimum is larger.
        float fillDuration = Mathf.Max(GameplayConfig.instance.scoreDisplaySettings.minimumFillSeconds, ((float)(b - a) / (float)maxScore) * GameplayConfig.instance.scoreDisplaySettings.entireBarFillSeconds);

        if (doWhiteOut)
        {
            _flashCoroutine = StartCoroutine(FlashBar());
        }

        _tweenBarCoroutine = StartCoroutine(TweenScoreCoroutine(a, b, maxScore, fillDuration));
    }

    private void AnimateCompletionFeedback(Vector3 sourcePosition)
    {
        GameObject effect = GameObject.Instantiate(GameplayConfig.instance.objectiveCompletePrefab, FindObjectOfType<GameController>().transform);

        DynamicEffectCurve dynamicEffect = effect.GetComponent<DynamicEffectCurve>();

        // The effect travels from the score source to this display's centre, and on arrival the
        // flash and the delayed particles start.
        dynamicEffect.Play(sourcePosition, GetComponent<RectTransform>().GetWorldRect().center, () =>
        {
            StartCoroutine(CompletionFeedback(GameplayConfig.instance.scoreDisplaySettings.completionEffectDuration)); 
        });
    }

    private System.Collections.IEnumerator CompletionFeedback(float duration)
    {
        // Stored in _flashCoroutine so a later AnimateScore can stop this flash.
        _flashCoroutine = StartCoroutine(FlashBar());

        yield return new WaitForSeconds(GameplayConfig.instance.scoreDisplaySettings.completionEffectParticleDelay);

        _completionEffectParticleSystems.Fire();
    }

    private System.Collections.IEnumerator FlashBar()
    {
        float t = 0f;

        while (t < 1f)
        {
            // The curve value at normalized time t blends from the clear colour to the flash
            // colour; the blend is unclamped, so curve values above 1 overshoot.
            _progressFlashImage.color = Color.LerpUnclamped(_clearColor, _flashColor, GameplayConfig.instance.scoreDisplaySettings.scoreWhiteOutCurve.Evaluate(t));
            yield return null;
            t += Time.deltaTime / GameplayConfig.instance.scoreDisplaySettings.whiteOutSeconds;
        }

        // Ends on the clear colour whatever the curve's last sample was.
        _progressFlashImage.color = _clearColor;
    }

    private System.Collections.IEnumerator TweenScoreCoroutine(int a, int b, int maxScore, float duration)
    {
        float t = 0f;

        while (t < 1f)
        {
            float lerpScore = Mathf.LerpUnclamped(a, b, GameplayConfig.instance.scoreDisplaySettings.scoreFillCurve.Evaluate(t));
            _scoreText.text = ((int)lerpScore).ToString();
            UpdateScorebarFill(lerpScore / (float)maxScore);
            yield return new WaitForEndOfFrame();
            t += Time.deltaTime / duration;
        }

        // After the loop, the text and bar are set exactly to b, because the last tween frame may
        // stop short or be truncated by the int cast.
        _scoreText.text = b.ToString();
        UpdateScorebarFill((float)b / (float)maxScore);
    }
}

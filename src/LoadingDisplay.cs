/*
 * Runs a loading screen whose gem sprites, gradient background and progress bar are themed by a
 * gem value that cycles from 1 to 10 across fuses. FadeIn themes the display, resets progress and
 * animates it to a third. Fuse waits, shows the next gem as a shadow, moves progress to two thirds
 * and plays the fuse clip before advancing the gem. Coroutines animate a progress value that
 * LateUpdate applies to the bar, along with image colors, while the display is active. FadeOut
 * plays the disappear clip, then switches the display off.
 */
using Hatched;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class LoadingDisplay : MonoBehaviour
{
	[Serializable]
	private class GradientColors
	{
		[SerializeField] private Color _A = Color.white;
		public Color A {get{return _A;}}
		
		[SerializeField] private Color _B = Color.black;
		public Color B {get{return _B;}}
	}
	
	[SerializeField] [Space] private GradientColors[] _bgPerItem;
	[SerializeField] private GradientColors[] _progressBarPerItem;
	
	private bool _isActive;
	public bool isActive {get{return _isActive;}}
	private bool _isFusing;
	public bool isFusing {get{return _isFusing;}}
	
	[SortingLayerAttribute]
	[SerializeField] private SortingLayerSetting _loadingLayer;
	
	[SerializeField] private Animator _mainAnim;
	
	[SerializeField] private Image _background;
	[SerializeField] private Image _progressBar;
	
	[SerializeField] private SpriteRenderer _leftGem;
	[SerializeField] private SpriteRenderer _leftGemShadow;
	[SerializeField] private SpriteRenderer _rightGem;
	[SerializeField] private SpriteRenderer _rightGemShadow;
	
	[SerializeField] private Animator _fuseAnim;
	[SerializeField] private BoardItem _fusedGem;
	[SerializeField] private SpriteRenderer _fusedGemShadow;
	
	[SerializeField] private float _fuseBGTintDuration = 1f;
	[SerializeField] private float _preFuseDelay;
	
	/// <summary>
	/// Gem value from 1 to 10; gradient arrays are read at this value minus one.
	/// </summary>
	private int _startingGem = 1;
	
	private Coroutine _progressRoutine;
	private float _currentProgressPercent;
	
	public void FadeIn(Action onComplete)
	{
		_isActive = true;
		enabled = true;
		_mainAnim.enabled = true;
		
		LayerManager.instance.AddObject(gameObject, _loadingLayer.id, true);
		
		//Visuals
		_leftGem.sprite = Main.instance.GetItemSpriteSet(_startingGem).normal;
		_leftGemShadow.sprite = _leftGem.sprite;
		
		_rightGem.sprite = _leftGem.sprite;
		_rightGemShadow.sprite = _leftGem.sprite;
		
		// Gem 1 uses entry 0 of each gradient array.
		_background.material.SetColor("_ColorA", _bgPerItem[_startingGem - 1].A);
		_background.material.SetColor("_ColorB", _bgPerItem[_startingGem - 1].B);
		
		_progressBar.material.SetColor("_ColorA", _progressBarPerItem[_startingGem - 1].A);
		_progressBar.material.SetColor("_ColorB", _progressBarPerItem[_startingGem - 1].B);
		
		//Animation
		StartCoroutine(_mainAnim.PlayToCompletion("Appear", 0, onComplete));
		
		//Progress bar
		_currentProgressPercent = 0f;
		// Reset first so the bar grows from empty to a third, e.g. over 0.75 s with a 0.5 s
		// pre-fuse delay.
		SetProgress(0.33f, _preFuseDelay + 0.25f);
	}
	
	public void Fuse()
	{
		_isFusing = true;
		StartCoroutine(FuseRoutine());
	}
	
	private IEnumerator FuseRoutine()
	{
		//Start the shadow gem
		yield return new WaitForSeconds(_preFuseDelay);
		
		// The shadow shows the gem value one above the current one.
		_fusedGemShadow.sprite = Main.instance.GetItemSpriteSet(_startingGem + 1).normal;
		SetProgress(0.66f, 0.25f);
		
		//BG tint...
		yield return StartCoroutine(_mainAnim.PlayToCompletion("Fuse", 0));
		// Advances only after the fuse clip ends and wraps 10 back to 1, so values stay within 1
		// to 10.
		if ((_startingGem += 1) >= 11){_startingGem = 1;}
		
		_isFusing = false;
	}
	
	/// <summary>
	/// Shows the fused gem at the current value, starts its upgrade and the background tint, and
	/// fills the bar to 100% over one second.
	/// </summary>
	private void FuseEffects()
	{
		//Show the new gem + effects
		_fusedGem.gameObject.SetActive(true);
		_fusedGem.SetValue(_startingGem);
		StartCoroutine(_fusedGem.Upgrade(2, 0, "UI", _loadingLayer.id));
		StartCoroutine(BGTintRoutine());
		SetProgress(1f, 1f);
	}
	
	/// <summary>
	/// Blends the background from the current gem's gradient to the next one's over
	/// _fuseBGTintDuration, then sets the end colors exactly. It reads index _startingGem, so the
	/// array needs one entry more than the current gem value.
	/// </summary>
	private IEnumerator BGTintRoutine()
	{
		Color beginA = _bgPerItem[_startingGem - 1].A;
		Color beginB = _bgPerItem[_startingGem - 1].B;
		Color endA = _bgPerItem[_startingGem].A;
		Color endB = _bgPerItem[_startingGem].B;
		
		float progress = 0f;
		float percentage;
		while (progress < _fuseBGTintDuration)
		{
			percentage = progress / _fuseBGTintDuration;
			_background.material.SetColor("_ColorA", Color.Lerp(beginA, endA, percentage));
			_background.material.SetColor("_ColorB", Color.Lerp(beginB, endB, percentage));
			
			yield return null;
			// Time is added after the yield, so the first frame uses 0.
			progress += Time.deltaTime;
		}
		
		_background.material.SetColor("_ColorA", endA);
		_background.material.SetColor("_ColorB", endB);
	}
	
	public void SetProgress(float percent, float duration)
	{
		// Stopping the earlier run makes the new animation start from the value reached so far.
		if (_progressRoutine != null){StopCoroutine(_progressRoutine);}
		
		_progressRoutine = StartCoroutine(ProgressScalingRoutine(percent, duration));
	}
	
	private IEnumerator ProgressScalingRoutine(float percent, float duration)
	{
		// Captures the start so each frame interpolates linearly. Example: from 0.2 to 0.66 over
		// 0.25 s, the value is 0.43 at 0.125 s; a zero duration skips the loop and jumps to the
		// target.
		float percentBegin = _currentProgressPercent;
		float percentDiff = percent - _currentProgressPercent;
		
		float progress = 0f;
		while (progress < duration)
		{
			_currentProgressPercent = percentBegin + (percentDiff * (progress / duration));
			
			yield return null;
			progress += Time.deltaTime;
		}
		
		_currentProgressPercent = percent;
	}
	
	private void ScaleProgressBar()
	{
		// Scales the bar's width by progress and shifts its _ColorB from the gem's A color toward
		// its B color as it fills.
		_progressBar.transform.localScale = new Vector3(_currentProgressPercent, 1f, 1f);
		_progressBar.material.SetColor("_ColorB", Color.Lerp(_progressBarPerItem[_startingGem - 1].A, _progressBarPerItem[_startingGem - 1].B, _currentProgressPercent));
	}
	
	public void FadeOut(Action onComplete)
	{
		StartCoroutine(_mainAnim.PlayToCompletion("Disappear", 0,
			delegate
			{
				// State is cleared only after the Disappear clip ends, so LateUpdate keeps
				// updating the bar until then.
				_isActive = false;
				enabled = false;
				_mainAnim.enabled = false;
				onComplete();
			}));
	}
	
	//Enabled through the animators
	private void LateUpdate()
	{
		// Applies only while active; FadeIn and FadeOut also toggle enabled.
		if (_isActive)
		{
			UpdateGradients();
			ScaleProgressBar();
		}
	}
	
	private void UpdateGradients()
	{
		// Copies each image's color onto its material every frame.
		_background.material.color = _background.color;
		_progressBar.material.color = _progressBar.color;
	}
}

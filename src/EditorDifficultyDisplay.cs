/*
 * Edits a level's move limit and target score as text fields, and reads parse the text, falling
 * back to 0. UpdateMoves and UpdateScore normalize the text, passing parsed values through
 * RestrictToRange and reporting a data change; Initialize writes both numbers and then runs both
 * updates.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays the move limit and the score to beat
/// </summary>
public class EditorDifficultyDisplay : LevelEditorComponent
{
	[SerializeField]
	private InputField   _movesInput;
	[SerializeField]
	private InputField   _scoreInput;

	#region Public Methods

	public int moves    { get { int val; if (int.TryParse(_movesInput.text, out val)) return val; return 0; } }
	public int score    { get { int val; if (int.TryParse(_scoreInput.text, out val)) return val; return 0; } }

	public void Initialize(int limit, int score)
	{
		_movesInput.text = limit.ToString();
		_scoreInput.text = score.ToString();

		UpdateMoves();
		UpdateScore();
	}

	/// <summary>
	/// Writes the strings as given, without normalizing them or raising DataChange.
	/// </summary>
	public void Reset(string moves = "0", string score = "0")
	{
		_movesInput.text = moves;
		_scoreInput.text = score;
    }

    public void SetScore(int amount)
    {
        // Comparing the text skips the update and DataChange when the score is already shown, for
        // example text "500" with amount 500.
        if (_scoreInput.text != amount.ToString())
        {
            _scoreInput.text = amount.ToString();
            UpdateScore();
        }
    }

	public void UpdateMoves()
	{
		int val;
		if (int.TryParse(_movesInput.text, out val))
			RestrictToRange(ref val, 0, 99999);
		else
			val = 0;

		_movesInput.text = val.ToString();

		DataChange();
	}

	public void UpdateScore()
	{
		int val;
		if (int.TryParse(_scoreInput.text, out val))
			RestrictToRange(ref val, 0, 999999999);
		else
			val = 0;

		_scoreInput.text = val.ToString();

		DataChange();
	}

	#endregion
}

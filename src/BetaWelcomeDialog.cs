/*
 * Closes by destroying its own object, then calls onClose if one is set.
 */
using System;
using UnityEngine;

public class BetaWelcomeDialog : MonoBehaviour
{
	//Set this externally
	public Action onClose;
	
	public void onClosePressed()
	{
		Destroy(this.gameObject);
		if (onClose != null){onClose();}
	}
}

/*
 * Lets the player choose a profile name, prefilled with the social user name or a random entry
 * from an inspector list, and sends it to the profile manager as a rename. The field-change and
 * end-edit handlers keep length error flags, and Accept sends a request only when no flag is set
 * and no request is pending. It also drives a tutorial pointer, first at desc1 and then, once
 * editing has finished, at desc2.
 */
using System;
using Tutorial;
using UnityEngine;

public class NameEntryPopup : AbstractPopupController 
{
	public TMPro.TMP_InputField input;
	[SerializeField] private string[] randomUserNames = null;
	[SerializeField] private NameEntryTutorialDesc tutorialDesc;

	private const string prefabPath = "UIScreensTemp/Popup/NameEntryPopup";

	private int MinNameLength = 3;
	private int MaxNameLength = 14;

	private string previousName = string.Empty;
	private string NameValue = string.Empty;
	
	private bool RequestSent = false;
	private bool showPointer = false;
	private bool editingFinished = false;
	private bool showPointerToButton = false;
	
	[Flags]
	private enum NamingError: int
	{
		LengthTooSmall			= 0x01,
		LengthTooLarge			= 0x02,
		ContainsSpecialCharacters = 0x04
	}

	/// <summary>
	/// Starts as LengthTooSmall, so Accept does nothing until SetNameValue has seen a name of at
	/// least three characters.
	/// </summary>
	NamingError NamingErrorFlags = NamingError.LengthTooSmall;

	public static NameEntryPopup Launch()
	{
		NameEntryPopup dialog = GameObject.Instantiate<NameEntryPopup>(Resources.Load<NameEntryPopup>(prefabPath));
		return dialog;
	}

	public void Start()
	{
		// An unauthenticated local user, or one with an empty name, falls back to the random name
		// list.
		string originalName = UnityEngine.Social.localUser.authenticated ? UnityEngine.Social.localUser.userName : string.Empty;

		if(string.IsNullOrEmpty(originalName))
		{
			if(randomUserNames == null || randomUserNames.Length == 0)
			{
				Debug.LogError("this should never happen as the randomUserNames should always exist");
				originalName = string.Empty;
			}
			else
			{
				originalName = randomUserNames[UnityEngine.Random.Range(0, randomUserNames.Length)];
			}
		}

		input.text = originalName;
		previousName = originalName;
	}
    
	public void OnAcceptButtonClick()
	{
		// Zero means no error flag is set.
		if (NamingErrorFlags == 0)
		{
			// RequestSent blocks repeat taps while a rename is in flight. The callback clears it
			// on success and failure alike, so a failed rename can be retried.
			if (!RequestSent)
			{
				Debug.Log("Rename requested. Waiting for server response...");
				RequestSent = true;
				MonoSingletonAuto<ProfileManager>.Instance.RequestProfileRename(NameValue, delegate(bool error)
				{
					RequestSent = false;
					if (!error)
					{
						Debug.Log("Rename successful");
						CloseButtonPressed();
					}
					else
					{
						Debug.Log("Rename unsuccessful");
					}
				});
			}
		}
		else
		{
			Debug.Log("Rename unsuccessful. Name has errors (" + NamingErrorFlags.ToString() + ")");
		}
	}

	public void OnNameFieldChanged(string value)
	{
		SetNameValue(value);

		// Cuts overlong input back to the maximum: a 16-character value keeps its first 14
		// characters.
		if ((NamingErrorFlags & NamingError.LengthTooLarge) > 0)
			input.text = value.Substring(0, MaxNameLength);
	}
		
	private void SetNameValue(string value)
	{
		this.NameValue = value;
            
		if(NameValue.Length < MinNameLength)
			NamingErrorFlags |= NamingError.LengthTooSmall;
		else
			NamingErrorFlags &= ~NamingError.LengthTooSmall;

		if(MaxNameLength < NameValue.Length)
			NamingErrorFlags |= NamingError.LengthTooLarge;
		else
			NamingErrorFlags &= ~NamingError.LengthTooLarge;	
	}

	public void OnNameFieldEndEdit(string value)
	{
		// A name shorter than three characters is cleared when editing ends rather than kept.
		if((NamingErrorFlags & NamingError.LengthTooSmall) > 0)
			input.text = string.Empty;
       
		previousName = input.text;
		editingFinished = true;
	}

	public override void Close() 
	{
		GameObject.Destroy(gameObject);
	}

	public override void SetInteractive(bool isInteractive)
	{
	}

	public override void tutorialUpdate(TutorialStep step)
	{
		var tutorialStep = step as FrontendTutorialStep;

		// Each pointer is shown at most once: desc1 on the first update, if it is set, and desc2
		// on the first update after editing has finished.
		if (!showPointer)
		{
			showPointer = true;
			if (tutorialDesc.desc1 != null)
			{
				tutorialStep.PointAt(tutorialDesc.desc1.pointAt, tutorialDesc.desc1.state, tutorialDesc.desc1.offset);
			}
		}
		else if (editingFinished && !showPointerToButton)
		{
			showPointerToButton = true;
			tutorialStep.PointAt(tutorialDesc.desc2.pointAt, tutorialDesc.desc2.state, tutorialDesc.desc2.offset);
		}
	}

	public override void tutorialExit(TutorialStep step)
	{
		FrontendTutorialStep tutorialStep = step as FrontendTutorialStep;
		tutorialStep.Release();
	}
}

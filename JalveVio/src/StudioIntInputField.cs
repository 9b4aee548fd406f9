/*
 * Integer counterpart of the float input field. It writes the value from a caller-supplied getter
 * into a TextMeshPro input while unfocused, and parses and previews the typed text on every
 * focused frame. One command state per focus session is created, updated with each parsed value,
 * and registered with StudioUndo when focus ends or Clear runs. A null state getter, or one that
 * returns null, skips undo tracking while previews still apply.
 */
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StudioIntInputField : MonoBehaviour
{
	public struct ParseResult
	{
		public bool didParse;
		public int parsedVal;
	}
	public TMP_InputField inputField;
	public string overrideString = string.Empty;
	public bool paused;
	public bool useOverrideString = false;

	public Action OnFocusStart;
	public Action OnFocusEnd;

	/// <summary>
	/// True from any unfocused frame until the next focused one; it triggers the one-time text
	/// reset when editing starts.
	/// </summary>
	bool shouldReset = true;
	bool focusStarted;

	private bool initialized = false;
	private ICommandState commandState;
	private Func<int> GetTargetInt;
	private Action<int> SetTargetInt;
	private Func<ICommandState> GetCommandState;
	private Action<ICommandState, int> UpdateCommandState;
	private Func<Color> GetTargetColor;

	public void Configure(Func<int> getInt, Action<int> setPreviewInt, Func<ICommandState> getStateToUndo, Action<ICommandState, int> applyUndoValueToInputOrEvent, Func<Color> GetTargetColor = null)
	{
		this.GetTargetInt = getInt;
		this.SetTargetInt = setPreviewInt;
		this.GetCommandState = getStateToUndo;
		this.UpdateCommandState = applyUndoValueToInputOrEvent;
		this.GetTargetColor = GetTargetColor;

		initialized = true;
	}

	/// <summary>
	/// Registers any pending undo state, then detaches all callbacks; paused and the focus flag
	/// keep their current values here.
	/// </summary>
	public void Clear()
	{
		GetTargetInt = null;
		SetTargetInt = null;
		GetCommandState = null;
		UpdateCommandState = null;
		GetTargetColor = null;
		if (commandState != null)
		{
			StudioUndo.Instance.RegisterCommandState(commandState);
			commandState = null;
		}
		initialized = false;
		OnFocusStart = null;
		OnFocusEnd = null;
	}

	void Update()
	{
		// Focus edges fire before the initialized/paused check, so the callbacks run even while
		// paused or before Configure.
		if (inputField.isFocused && !focusStarted)
		{
			focusStarted = true;
			if (OnFocusStart != null)
			{
				OnFocusStart.Invoke();
			}
		}

		if (!inputField.isFocused && focusStarted)
		{
			focusStarted = false;
			if (OnFocusEnd != null)
			{
				OnFocusEnd.Invoke();
			}
		}

		if (!initialized || paused)
		{
			return;
		}

		if (!inputField.isFocused)
		{
			if (commandState != null)
			{
				StudioUndo.Instance.RegisterCommandState(commandState);
				commandState = null;
			}

			if (useOverrideString)
			{
				// "D" prints plain digits with a leading minus when negative; for example, -3
				// becomes "-3".
				inputField.text = string.Format(overrideString, GetTargetInt().ToString("D"));
			}
			else
			{
				inputField.text = GetTargetInt().ToString("D");
			}

			if (GetTargetColor != null)
			{
				inputField.textComponent.color = GetTargetColor();
			}

			shouldReset = true;
			return;
		}
		else
		{
			// Swaps any override-formatted text for the bare number and restarts editing, so the
			// text can be parsed.
			if(shouldReset)
			{
				inputField.text = GetTargetInt().ToString("D");
				inputField.DeactivateInputField(false);
				inputField.ActivateInputField();

				shouldReset = false;
			}
			var result = Parse();

			if (result.didParse)
			{
				if (commandState == null)
				{
					// A null getter, or one that returns null, disables undo for this field
					// without blocking previews.
					if(GetCommandState != null)
					{
						commandState = GetCommandState();
					}
				}

				if (commandState != null)
				{
					UpdateCommandState(commandState, result.parsedVal);
				}
				
				// Called on every focused frame with the parsed value, even when it is unchanged.
				SetTargetInt(result.parsedVal);
			}
		}
	}

	public ParseResult Parse()
	{
		ParseResult result = new ParseResult();

		int parseAttempt = 0;
		// Only whole numbers parse: "12" yields 12, while "1.5" fails and leaves the target
		// untouched.
		bool success = int.TryParse(inputField.text, out parseAttempt);

		result.didParse = success;
		result.parsedVal = parseAttempt;

		return result;
	}

	/// <summary>
	/// Keeps only digits, '-', '.' and ','; for example, "a1,2b" becomes "1,2".
	/// </summary>
	private string StripString(string s)
	{
		StringBuilder newValidString = new StringBuilder();
		char[] validChars = "0123456789-.,".ToCharArray();

		foreach (char c in s)
		{
			if (Array.IndexOf(validChars, c) >= 0)
			{
				newValidString.Append(c);
			}
		}

		return newValidString.ToString();
	}
}

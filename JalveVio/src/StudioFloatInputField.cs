/*
 * Binds a TextMeshPro input field to a float supplied by caller closures and turns each focus
 * session into one undo entry. While unfocused, every frame writes the current value into the
 * field, optionally through a format string. While focused, it parses the text every frame, calls
 * the preview setter with each parsed value and feeds that value into a command state created on
 * the first successful parse. Losing focus or calling Clear registers that state with StudioUndo
 * and drops it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StudioFloatInputField : MonoBehaviour
{
	public struct ParseResult
	{
		public bool didParse;
		public float parsedVal;
	}
	public TMP_InputField inputField;
	/// <summary>
	/// Format string with {0} for the value; used only when useOverrideString is set, and only
	/// while unfocused.
	/// </summary>
	public string overrideString = string.Empty;
	public bool paused;

	public Action OnFocusStart;
	public Action OnFocusEnd;

	public bool useOverrideString = false;

	/// <summary>
	/// True from any unfocused frame until the next focused one; it triggers the one-time text
	/// reset when editing starts.
	/// </summary>
	bool shouldReset = true;
	bool focusStarted;

	private bool initialized = false;
	private ICommandState commandState;
	private Func<float> GetTargetFloat;
	private Action<float> SetTargetFloat;
	private Func<ICommandState> GetCommandState;
	private Action<ICommandState, float> UpdateCommandState;
	private Func<Color> GetTargetColor;

	public void Configure(Func<float> getFloat, Action<float> setPreviewFloat, Func<ICommandState> getStateToUndo, Action<ICommandState, float> applyUndoValueToInputOrEvent, Func<Color> GetTargetColor = null)
	{
		this.GetTargetFloat = getFloat;
		this.SetTargetFloat = setPreviewFloat;
		this.GetCommandState = getStateToUndo;
		this.UpdateCommandState = applyUndoValueToInputOrEvent;
		this.GetTargetColor = GetTargetColor;

		initialized = true;
	}

	public void Clear()
	{
		GetTargetFloat = null;
		SetTargetFloat = null;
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
		paused = false;
		focusStarted = false;
	}

	void Update()
	{
		// Focus edges are detected before the initialized/paused check, so OnFocusStart and
		// OnFocusEnd still fire while paused or before Configure.
		if(inputField.isFocused && !focusStarted)
		{
			focusStarted = true;
			if(OnFocusStart != null)
			{
				OnFocusStart.Invoke();
			}
		}

		if(!inputField.isFocused && focusStarted)
		{
			focusStarted = false;
			if(OnFocusEnd != null)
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
				// "F" gives fixed-point text; for example, 0.5 becomes "0.50" under a culture with
				// two default decimals.
				inputField.text = string.Format(overrideString, GetTargetFloat().ToString("F"));
			}
			else
			{
				inputField.text = GetTargetFloat().ToString("F");
			}

			if(GetTargetColor != null)
			{
				inputField.textComponent.color = GetTargetColor();
			}

			shouldReset = true;
			return;
		}
		else
		{
			// Replaces any override-formatted text with the plain number and restarts editing, so
			// the user edits a value that can be parsed.
			if(shouldReset)
			{
				inputField.text = GetTargetFloat().ToString("F");
				inputField.DeactivateInputField(false);
				inputField.ActivateInputField();

				shouldReset = false;
			}
			var result = Parse();
			// Unparseable text, such as "abc" or an empty field, leaves the target unchanged and
			// creates no undo state.
			if (result.didParse)
			{
				if (commandState == null)
				{
					commandState = GetCommandState();
				}

				UpdateCommandState(commandState, result.parsedVal);
				// Runs on every focused frame, even when the value is unchanged; the configured
				// setters guard against repeats themselves.
				SetTargetFloat(result.parsedVal);
			}
		}
	}

	public ParseResult Parse()
	{
		ParseResult result = new ParseResult();

		float parseAttempt = 0f;
		// Uses the current culture's number format, since no format provider is given.
		bool success = float.TryParse(inputField.text, out parseAttempt);

		result.didParse = success;
		result.parsedVal = parseAttempt;

		return result;
	}
}

/*
 * Binds a TextMeshPro input field to a string supplied by caller closures. While unfocused, each
 * frame shows the getter's value and optional colour. While focused, the typed text goes into a
 * command state created once per focus session, and, unless onlySetOnFocusEnd is set, into the
 * setter every frame. With onlySetOnFocusEnd, the setter runs once on the frame focus is lost,
 * just before that same frame refreshes the field from the getter and registers the pending state
 * with StudioUndo.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StudioStringInputField : MonoBehaviour
{
	public TMP_InputField inputField;
	public bool paused;

	public Action OnFocusStart;

	// when going from focused to unfocused
	public Action OnFocusEnd;

	public bool onlySetOnFocusEnd = false;

	bool focusStarted;

	private bool initialized = false;
	private ICommandState commandState;
	private Func<string> GetTargetString;
	private Action<string> SetTargetString;
	private Func<ICommandState> GetCommandState;
	private Action<ICommandState, string> UpdateCommandState;
	private Func<Color> GetTargetColor;

	/// <summary>
	/// Reflects the flag updated in Update, so it follows the input's real focus state with up to a
	/// frame's delay.
	/// </summary>
	public bool Focused => focusStarted;

	public void Configure(Func<string> getString, Action<string> setPreviewString, Func<ICommandState> getStateToUndo, Action<ICommandState, string> applyUndoValueToInputOrEvent, Func<Color> GetTargetColor = null)
	{
		this.GetTargetString = getString;
		this.SetTargetString = setPreviewString;
		this.GetCommandState = getStateToUndo;
		this.UpdateCommandState = applyUndoValueToInputOrEvent;
		this.GetTargetColor = GetTargetColor;

		initialized = true;
	}

	public void Clear()
	{
		GetTargetString = null;
		SetTargetString = null;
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
		// Unlike the numeric fields, the string field's Clear keeps focusStarted, so a focus-end
		// edge can still fire afterwards.
		paused = false;
	}

	private void Update()
	{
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
			
			// On the focus-loss frame the final text is committed first, and OnFocusEnd runs after
			// it, so handlers see the committed value.
			if(onlySetOnFocusEnd)
			{
				if(inputField.text.Length > 0)
				{
					SetTargetString(inputField.text);
				}
				else
				{
					SetTargetString(string.Empty);
				}
			}
			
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

			// Overwrites the field on every unfocused frame, so text set directly on inputField is
			// replaced by the getter's value.
			inputField.text = GetTargetString();

			if (GetTargetColor != null)
			{
				inputField.textComponent.color = GetTargetColor();
			}
		}
		else
		{
			// A null state getter, or one that returns null, means no undo tracking; the text is
			// still applied below.
			if (commandState == null)
			{
				if(GetCommandState != null)
				{
					commandState = GetCommandState();
				}
			}

			if (commandState != null)
			{
				UpdateCommandState(commandState, inputField.text);
			}

			if (!onlySetOnFocusEnd)
			{
				if(inputField.text.Length > 0)
				{
					SetTargetString(inputField.text);
				}
				else
				{
					SetTargetString(string.Empty);
				}
			}
		}
	}
}

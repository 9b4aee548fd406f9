/*
 * Edits a curved event caster's maximum speed and jog speed through two input fields. The
 * max-speed field shows and accepts the reciprocal of MaxNormalizedSpeed. Typed values wait in a
 * local until focus ends, then the inverse is written back and an undo command state made at focus
 * start is registered. The jog field shows the multiplier as a whole percentage and writes it to
 * the caster on each preview.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.UI;
using UnityEngine;

public class CurvedEventSpeedConfigurationSubcell : BaseMenu
{
    public StudioFloatInputField maxSpeedInput;
    public StudioIntInputField jogSpeedInput;

    CurvedEventCasterSpeedCommandState commandState;

    public void Configure(Part part)
    {
        CurvedEventCaster eventCaster = part as CurvedEventCaster;
        // The shown value is inverted, so a MaxNormalizedSpeed of 0.25 appears as 4.
        float cachedSpeed = 1f/eventCaster.MaxNormalizedSpeed;

        maxSpeedInput.Configure(
            getFloat: () => { return (1f/ eventCaster.MaxNormalizedSpeed); },
            setPreviewFloat: (i) => { cachedSpeed = i; },
            getStateToUndo: () => { return null; },
            applyUndoValueToInputOrEvent: (cms, i) => { });

        maxSpeedInput.OnFocusStart += () =>
        {
            commandState = new CurvedEventCasterSpeedCommandState(eventCaster);
        };

        maxSpeedInput.OnFocusEnd += () =>
        {
            if (maxSpeedInput.inputField.wasCanceled)
            {
                cachedSpeed = 1f / eventCaster.MaxNormalizedSpeed;
                return;
            }

            // Approximately keeps a float round trip through 1/x from registering an undo step
            // when nothing changed.
            if (!Mathf.Approximately(1f/ eventCaster.MaxNormalizedSpeed, cachedSpeed))
            {
                eventCaster.MaxNormalizedSpeed = 1f/ cachedSpeed;
                commandState.newSpeed = eventCaster.MaxNormalizedSpeed;
                StudioUndo.Instance.RegisterCommandState(commandState);
            }
        };

        jogSpeedInput.Configure(
            getInt: () => { return Mathf.RoundToInt(eventCaster.JogSpeedMultiplier * 100); },
            setPreviewInt: (i) =>
            {
                // A preview of 150 sets the multiplier to 1.5 with no undo step.
                eventCaster.JogSpeedMultiplier = i / 100f;
                
            },
            getStateToUndo: () => { return null; },
            applyUndoValueToInputOrEvent: (cs, i) => { });
    }
}

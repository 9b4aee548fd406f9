/*
 * Groups several undo records into one step. Apply and Revert run every member in list order. The
 * domain, equivalence and save-state answers are combined from the members. GetCommands also
 * searches nested wrappers, so callers can find all records of one type inside a compound step.
 */
using BotTangoSerial;
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;

public class MultipleCommandWrapper : ICommandState
{
    public List<ICommandState> constituantCommands = new List<ICommandState>();
    public string name = "Unset Multi Wrapper";

    /// <summary>
    /// The list is kept by reference, not copied, so later changes to it show up in this wrapper.
    /// </summary>
    public MultipleCommandWrapper(List<ICommandState> commandStates, string name)
    {
        this.constituantCommands = commandStates;
        this.name = name;
    }

    public virtual void Apply()
    {
        foreach(ICommandState command in constituantCommands)
        {
            command.Apply();
        }
    }

    /// <summary>
    /// Example: members in Configure and Animate give Any; only Configure members give Configure;
    /// Audio-only members, or no members at all, also give Any.
    /// </summary>
    public virtual CommandStateDomain GetDomain()
    {
        bool containsConfigure = false;
        bool containsAnimate = false;

        foreach (ICommandState command in constituantCommands)
        {
            CommandStateDomain domain = command.GetDomain();

            if (domain == CommandStateDomain.Configure)
            {
                containsConfigure = true;
            }
            else if (domain == CommandStateDomain.Animate)
            {
                containsAnimate = true;
            }
        }

        if(containsConfigure && !containsAnimate)
        {
            return CommandStateDomain.Configure;
        }
        else if(containsAnimate && !containsConfigure)
        {
            return CommandStateDomain.Animate;
        }
        else
        {
            return CommandStateDomain.Any;
        }
    }

    public virtual string GetName()
    {
        return name;
    }

    /// <summary>
    /// Revert runs front to back too, not in reverse.
    /// </summary>
    public virtual void Revert()
    {
        foreach (ICommandState command in constituantCommands)
        {
            command.Revert();
        }
    }

    /// <summary>
    /// True only when every member is a no-op; an empty wrapper counts as equivalent.
    /// </summary>
    public virtual bool IsEquivilent()
    {
        foreach (ICommandState command in constituantCommands)
        {
            if(!command.IsEquivilent()){ return false; }
        }
        return true;
    }

    /// <summary>
    /// One member that affects save state is enough; an empty wrapper returns false.
    /// </summary>
    public virtual bool EffectsSaveState()
    {
        foreach (ICommandState command in constituantCommands)
        {
            if (command.EffectsSaveState()) { return true; }
        }
        return false;
    }

   


    public virtual List<T> GetCommands<T>() where T : ICommandState
    {
        List<T> commands = new List<T>();

        foreach (ICommandState command in constituantCommands)
        {
            // A wrapper that is itself a T is added whole and not searched further.
            if(command is T)
            {
                commands.Add((T) command);
            }else if (command is MultipleCommandWrapper)
            {
                commands.AddRange(((MultipleCommandWrapper) command).GetCommands<T>());
            }
        }

        return commands;
    }

    /// <summary>
    /// Checks direct members only, unlike GetCommands, which also looks inside nested wrappers.
    /// </summary>
    public bool ContainsCommandType<T>() where T : ICommandState
    {
        foreach (ICommandState command in constituantCommands)
        {
            if (command is T)
            {
                return true;
            }
        }

        return false;
    }
}

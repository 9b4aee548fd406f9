/*
 * Switches a menu between its "active" and "inactive" transitions when a menu-activation event
 * arrives. The menu activates when the event names its own type and deactivates when the event
 * names another type or none. isActive stops a transition from replaying when the menu is already
 * in that state.
 */
using JalveVio.Core.UI;
using JalveVio.Core.Transitionable;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
	public class ActivatableBaseMenu : BaseMenu
	{
		[SerializeField] protected TransitionableObject activeTransition;

		protected bool isActive = false;

		protected override void Awake()
		{
			base.Awake();
			isActive = false;
			if (activeTransition != null)
			{
				activeTransition.TransitionTo("inactive", false);
			}
		}

		public override void HandleEvent(Core.Events.BaseEvent baseEvent)
		{
			UIEvent_MenuBecameActive UIEvent_MenuBecameActive = baseEvent as UIEvent_MenuBecameActive;
			if (UIEvent_MenuBecameActive != null)
			{
				if(UIEvent_MenuBecameActive.menuToSetActive != null)
				{
					// Type equality is exact, so a subclass instance matches only its own runtime
					// type and never its base menu type.
					if(UIEvent_MenuBecameActive.menuToSetActive == GetType() && !isActive)
					{
						SetActive(true);
					}
					else if (UIEvent_MenuBecameActive.menuToSetActive != GetType() && isActive)
					{
						SetActive(false);
					}
				}
				else if (isActive)
				{
					SetActive(false);
				}
			}

			base.HandleEvent(baseEvent);
		}

		public virtual void SetActive(bool active)
		{
			isActive = active;
			if (activeTransition != null)
			{
				if (active)
				{
					activeTransition.TransitionTo("active");
				}
				else
				{
					activeTransition.TransitionTo("inactive");
				}
			}
		}
	}
}

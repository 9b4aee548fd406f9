/*
 * Menu with no behaviour beyond BaseMenu, spawned by ResolutionPanelSpawner.
 */
using UnityEngine;
using JalveVio.Core.UI;

public class ResolutionPanel : BaseMenu
{

}

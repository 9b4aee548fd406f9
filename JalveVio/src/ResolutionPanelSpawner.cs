/*
 * Checks the screen every frame and shows its menu while the screen is narrower than 800 or
 * shorter than 600 pixels; otherwise it hides the menu.
 */
using UnityEngine;
using JalveVio.Core.UI;

public class ResolutionPanelSpawner : BaseMenuSpawner{

    private const int MIN_RES_X = 800;
    private const int MIN_RES_Y = 600;

    public void Update(){
        if(Screen.height < MIN_RES_Y || Screen.width < MIN_RES_X){
            //enable menu
            if(!IsShown){
                Show();
            }
        }
        else{
            //disable menu
            if (IsShown){
                Hide();
            }
        }
    }
}

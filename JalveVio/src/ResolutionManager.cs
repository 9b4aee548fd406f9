/*
 * On the first launch that has no saved marker, sets a windowed resolution equal to the current
 * screen resolution and then saves the marker so it happens only once. Screens of 800 pixels high
 * or less, or 1200 wide or less, are left unchanged. Context-menu entries delete preference keys.
 */
using UnityEngine;

/// <summary>
/// ResolutionManager will maximiize the app resolution to my current screen size, as a better default given the small window size used
/// </summary>
public class ResolutionManager : MonoBehaviour
{
    private const string INIT_RES_SET_KEY = "init_res_set";
    private const int MIN_RES_X = 1200;
    private const int MIN_RES_Y = 800;
    private bool ignoreEverything = false;

    void Start()
    {
        if (!PlayerPrefs.HasKey(INIT_RES_SET_KEY))
        {
            int height = Screen.currentResolution.height;
            // A screen at or below either limit returns before the marker is written, so the check
            // runs again on the next launch.
            if (height <= MIN_RES_Y || Screen.currentResolution.width <= MIN_RES_X)
            {
                ignoreEverything = true;
            }
            else
            {
                ignoreEverything = false;
            }

            if (ignoreEverything)
            {
                return;
            }
            // The false argument keeps the window out of fullscreen.
            Screen.SetResolution(Screen.currentResolution.width, height, false);
            PlayerPrefs.SetInt(INIT_RES_SET_KEY, 1);
        }
    }

    private void Update()
    {
    }

    [ContextMenu("Reset ResSet")]
    public void ResetResSet()
    {
        PlayerPrefs.DeleteKey("EULA_ACCEPTED");
    }

    [ContextMenu("Reset All")]
    public void ResetAll()
    {
        // Also removes the init marker, so the next start resizes again.
        PlayerPrefs.DeleteAll();
    }
}

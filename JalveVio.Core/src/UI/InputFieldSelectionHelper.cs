using TMPro;
using UnityEngine;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Tells keyboard shortcuts whether the user is typing in a text field.
    /// </summary>
    public static class InputFieldSelectionHelper
    {
        public static bool AnyInputFieldSelected()
        {
            foreach (TMP_InputField inputField in Object.FindObjectsOfType<TMP_InputField>())
            {
                if (inputField.isFocused)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

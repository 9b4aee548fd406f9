/*
 * Pairs a validity flag with an error message describing why media is invalid.
 */
using UnityEngine;

public class MediaProviderValidMediaResult
{
    public bool isValid;
    public string errorString;

    public MediaProviderValidMediaResult(bool isValid, string errorString)
    {
        this.isValid = isValid;
        this.errorString = errorString;
    }
}

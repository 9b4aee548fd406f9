/*
 * Keeps one IKEquivilent for each IK chain that passes validation, each built with this manager's
 * transform, and lets callers look them up by chain or destroy them all. The first lookup of
 * Instance finds the manager in the scene.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class IKManager : MonoBehaviour
{
    static IKManager _instance;
    public static IKManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<IKManager>();
            }
            return _instance;
        }
    }

    private List<IKEquivilent> spawnedEquivilents = new List<IKEquivilent>();

    public void BuildChainEquivilent(IKChain iKChain)
    {
        // Chains that report any error are skipped without a message, so GetIKEquivilent returns
        // null for them.
        if (iKChain.ValidateChain() != IKChain.ErrorState.None)
        {
            return;
        }

        spawnedEquivilents.Add((new IKEquivilent(iKChain, transform)));
    }

    public void ClearAllChains()
    {
        foreach(IKEquivilent equivilent in spawnedEquivilents)
        {
            // Each equivilent is destroyed before the list is replaced, so none stay reachable
            // from here afterwards.
            equivilent.Destroy();
        }
        spawnedEquivilents = new List<IKEquivilent>();
    }

    public IKEquivilent GetIKEquivilent(IKChain chain)
    {
        foreach(IKEquivilent equivilent in spawnedEquivilents)
        {
            // Returns the first match. Building the same chain twice keeps both entries.
            if(equivilent.iKChain == chain)
            {
                return equivilent;
            }
        }
        return null;
    }
}

/*
 * Holds the physics values for a chain or a chain node. Each numeric value is clamped on set to
 * between 0 and its maximum, and SetConfigForSimpleValue fills them from a preset level.
 */
using JalveVio.Bottango;
using UnityEngine;

public class PhysicsChainConfiguration
{
    /// <summary>
    /// Setting 200000 stores 100000, and setting −5 stores 0; the other clamped properties work the
    /// same way.
    /// </summary>
    public float Stiffness
    {
        get
        {
            return _stiffness;
        }
        set
        {
            value = Mathf.Clamp(value, 0, STIFFNESS_MAX);
            _stiffness = value;
        }
    }

    public float Torque
    {
        get
        {
            return _torque;
        }
        set
        {
            value = Mathf.Clamp(value, 0, TORQUE_MAX);
            _torque = value;
        }
    }

    public float Damping
    {
        get
        {
            return _damping;
        }
        set
        {
            value = Mathf.Clamp(value, 0, DAMPING_MAX);
            _damping = value;
        }
    }

    public float Mass
    {
        get
        {
            return _mass;
        }
        set
        {
            value = Mathf.Clamp(value, 0, MASS_MAX);
            _mass = value;
        }
    }

    public float Friction
    {
        get
        {
            return _friction;
        }
        set
        {
            value = Mathf.Clamp(value, 0, FRICTION_MAX);
            _friction = value;
        }
    }

    public Vector3 CenterOfMass
    {
        get
        {
            return _centerOfMass;
        }
        set
        {
            _centerOfMass = value;
        }
    }
    public const float STIFFNESS_MAX = 100000f;
    private float _stiffness;

    public const float TORQUE_MAX = 100000f;
    private float _torque;

    public const float DAMPING_MAX = 1000f;
    private float _damping;

    public const float MASS_MAX = 500;
    private float _mass;

    public const float FRICTION_MAX = 10f;
    private float _friction;

    private Vector3 _centerOfMass;

    /// <summary>
    /// The last level passed to SetConfigForSimpleValue, stored even when it matches no preset.
    /// </summary>
    public int simpleValue;

    /// <summary>
    /// Levels 0 to 4 set stiffness/torque to 500/10, 1000/25, 5000/50, 10000/100 and 100000/1000;
    /// any other level leaves those two unchanged. Every call resets damping to 10, mass to 1,
    /// friction to 0.05 and the center of mass to zero.
    /// </summary>
    public void SetConfigForSimpleValue(int simpleValue)
    {
        this.simpleValue = simpleValue;

        switch (simpleValue)
        {
            case 0:
                Stiffness = PhysicsChainConfiguration.MASS_MAX;
                Torque = PhysicsChainConfiguration.FRICTION_MAX;
                break;
            case 1:
                Stiffness = PhysicsChainConfiguration.DAMPING_MAX;
                Torque = 25f;
                break;
            case 2:
                Stiffness = 5000f;
                Torque = 50f;
                break;
            case 3:
                Stiffness = 10000f;
                Torque = 100f;
                break;
            case 4:
                Stiffness = 100000f;
                Torque = PhysicsChainConfiguration.DAMPING_MAX;
                break;
        }
        Damping = PhysicsChainConfiguration.FRICTION_MAX;
        Mass = 1f;
        Friction = 0.05f;
        CenterOfMass = Vector3.zero;
    }
}

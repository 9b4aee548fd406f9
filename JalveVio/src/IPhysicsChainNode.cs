/*
 * A node reporting its Part, its PhysicsChain and that chain's configuration.
 */
using BotTangoSerial;
using JalveVio.Bottango.Articulation;

public interface IPhysicsChainNode
{
    Part GetPart();

    PhysicsChain GetChain();
    PhysicsChainConfiguration GetChainConfiguration();
}

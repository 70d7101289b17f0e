/*
 * Tracks the player's four resource counts and supports spending, adding, synthesis of one of each
 * into plasma, and immutable snapshots for cycle retries. Each operation switches on ResourceType
 * and throws ArgumentOutOfRangeException for a value outside the four handled cases.
 */
using UnityEngine;

/// <summary>
/// Immutable copy of the four counts; GameCycle keeps one from each cycle start.
/// </summary>
public readonly struct PlayerResourcesSnapshot
{
    public int Liquid { get; }
    public int Gas { get; }
    public int Structure { get; }
    public int Plasma { get; }

    public PlayerResourcesSnapshot(int liquid, int gas, int structure, int plasma)
    {
        Liquid = liquid;
        Gas = gas;
        Structure = structure;
        Plasma = plasma;
    }
}
 
public class PlayerResources : MonoBehaviour
{
    [SerializeField] private int liquid = 2;
    [SerializeField] private int gas = 2;
    [SerializeField] private int structure = 2;
    [SerializeField] private int plasma = 2;
 
    public int Liquid => liquid;
    public int Gas => gas;
    public int Structure => structure;
    public int Plasma => plasma;
 
    /// <summary>
    /// Throws for unhandled enum values, and TrySpend relies on this before it touches any count.
    /// </summary>
    public int GetAmount(ResourceType resourceType)
    {
        switch (resourceType)
        {
            case ResourceType.Gas: return gas;
            case ResourceType.Liquid: return liquid;
            case ResourceType.Structure: return structure;
            case ResourceType.Plasma: return plasma;
            default:
                throw new System.ArgumentOutOfRangeException(nameof(resourceType));
        }
    }
 
    public bool TrySpend(ResourceType resourceType)
    {
        // A count below one returns false and changes nothing, so TrySpend never takes a count
        // below zero.
        if (GetAmount(resourceType) < 1)
            return false;
 
        switch (resourceType)
        {
            case ResourceType.Gas: gas--; break;
            case ResourceType.Liquid: liquid--; break;
            case ResourceType.Structure: structure--; break;
            case ResourceType.Plasma: plasma--; break;
            default:
                throw new System.ArgumentOutOfRangeException(nameof(resourceType));
        }
        return true;
    }
 
    public void Add(ResourceType resourceType, int amount)
    {
        // Zero or negative amounts throw, so Add never lowers a count.
        if (amount <= 0)
            throw new System.ArgumentOutOfRangeException(nameof(amount));
 
        switch (resourceType)
        {
            case ResourceType.Liquid: liquid += amount; break;
            case ResourceType.Gas: gas += amount; break;
            case ResourceType.Structure: structure += amount; break;
            case ResourceType.Plasma: plasma += amount; break;
            default:
                throw new System.ArgumentOutOfRangeException(nameof(resourceType));
        }
    }
 
    public bool TrySynthesizePlasma()
    {
        // Needs at least one each of liquid, gas and structure; for example, 2/2/2/2 becomes
        // 1/1/1/3.
        if (liquid < 1 || gas < 1 || structure < 1)
            return false;
 
        liquid--;
        gas--;
        structure--;
        plasma++;
        PrimalmatterAudio.Received();
        return true;
    }

    public PlayerResourcesSnapshot CaptureSnapshot()
    {
        return new PlayerResourcesSnapshot(liquid, gas, structure, plasma);
    }

    public void RestoreSnapshot(PlayerResourcesSnapshot snapshot)
    {
        // Overwrites all four counts with the snapshot values, discarding any change made since
        // the capture.
        liquid = snapshot.Liquid;
        gas = snapshot.Gas;
        structure = snapshot.Structure;
        plasma = snapshot.Plasma;
    }
 
    void Start()
    {
        
    }
 
    void Update()
    {
        
    }
}

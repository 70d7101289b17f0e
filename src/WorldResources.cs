/*
 * Holds one world's limited stock of its output resource and the rules for trading into it.
 * GetOutputAmount gives the yield for one input, and TryConvert charges the player that input,
 * takes the bonus from stock through Extract and credits the output. GetState sorts the stock into
 * four levels, RollResonance picks which other base resource earns the largest bonus, and
 * snapshots save and restore stock and resonance together.
 */
using UnityEngine;

public enum WorldState
{
    Whole,
    Fading,
    Depleting,
    Depleted
}

public readonly struct WorldResourcesSnapshot
{
    public int Stock { get; }
    public ResourceType ResonanceType { get; }

    public WorldResourcesSnapshot(int stock, ResourceType resonanceType)
    {
        Stock = stock;
        ResonanceType = resonanceType;
    }
}

public class WorldResources : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }

    /// <summary>
    /// Stock only pays for output beyond the first unit, so a conversion still yields 1 when stock
    /// is zero.
    /// </summary>
    [SerializeField]
    private int stock = 12;

    [SerializeField]
    private string displayName;

    [SerializeField]
    private ResourceType resonanceType;

    [SerializeField]
    private ResourceType outputType;

    public int Stock
    {
        get
        {
            return stock;
        }
    }
    public string DisplayName
    {
        get
        {
            return displayName;
        }
    }
    public ResourceType ResonanceType
    {
        get
        {
            return resonanceType;
        }
    }
    public ResourceType OutputType
    {
        get
        {
            return outputType;
        }
    }

    /// <summary>
    /// Thresholds are 0 for Depleted, 1–3 for Depleting, 4–8 for Fading and 9 and up for Whole, so
    /// the default of 12 starts as Whole.
    /// </summary>
    public WorldState GetState()
    {
        if (stock == 0)
        {
            return WorldState.Depleted;
        }
        if (stock <= 3)
        {
            return WorldState.Depleting;
        }
        if (stock <= 8)
        {
            return WorldState.Fading;
        }
        return WorldState.Whole;
    }

    public int Extract(int requested)
    {
        if (requested < 0)
        {
            throw new System.ArgumentOutOfRangeException(nameof(requested));
        }

        // Capped at what remains, so stock does not drop below zero; for example, asking for 2
        // with 1 left returns 1.
        int amount = System.Math.Min(requested, stock);
        stock -= amount;
        return amount;
    }

    /// <summary>
    /// The yield is 1 plus a bonus capped by stock: 0 when the input matches the output type, 2 for
    /// the resonance type, otherwise 1. For example, resonance input with stock 1 yields 2.
    /// </summary>
    public int GetOutputAmount(ResourceType inputType)
    {
        if (inputType == ResourceType.Plasma)
        {
            throw new System.ArgumentOutOfRangeException(nameof(inputType));
        }

        int requested = 1;
        if (inputType == outputType)
        {
            requested = 0;
        }
        else if (inputType == resonanceType)
        {
            requested = 2;
        }
        return 1 + System.Math.Min(requested, stock);
    }

    public bool TryConvert(PlayerResources player, ResourceType inputType)
    {
        // The yield is computed before spending, so a Plasma input throws before the player is
        // charged.
        int output = GetOutputAmount(inputType);
        if (!player.TrySpend(inputType))
        {
            return false;
        }

        int extracted = Extract(output - 1);
        player.Add(outputType, 1 + extracted);
        PrimalmatterAudio.Received();
        return true;
    }

    /// <summary>
    /// The resonance is one of the two base resources other than the output, each chosen with equal
    /// odds. Any other output type throws.
    /// </summary>
    public void RollResonance()
    {
        ResourceType first;
        ResourceType second;
        switch (outputType)
        {
            case ResourceType.Gas:
                first = ResourceType.Liquid;
                second = ResourceType.Structure;
                break;
            case ResourceType.Liquid:
                first = ResourceType.Gas;
                second = ResourceType.Structure;
                break;
            case ResourceType.Structure:
                first = ResourceType.Liquid;
                second = ResourceType.Gas;
                break;
            default:
                throw new System.ArgumentOutOfRangeException(nameof(outputType));
        }

        resonanceType = Random.Range(0, 2) == 0 ? first : second;
    }

    public WorldResourcesSnapshot CaptureSnapshot()
    {
        return new WorldResourcesSnapshot(stock, resonanceType);
    }

    public void RestoreSnapshot(WorldResourcesSnapshot snapshot)
    {
        stock = snapshot.Stock;
        resonanceType = snapshot.ResonanceType;
    }
}

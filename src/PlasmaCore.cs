/*
 * Holds deposited plasma up to a goal of six. Each deposit takes one plasma from the player, and
 * the count is snapshotted and restored as a plain int.
 */
using UnityEngine;
 
public class PlasmaCore : MonoBehaviour
{
    private const int TargetPlasma = 6;
 
    [SerializeField] private int storedPlasma;
 
    public int StoredPlasma => storedPlasma;
 
    public int Goal => TargetPlasma;
 
    public bool TryDeposit(PlayerResources player)
    {
        if (storedPlasma >= TargetPlasma || !player.TrySpend(ResourceType.Plasma))
            return false;
 
        storedPlasma++;
        PrimalmatterAudio.Inserted();
        return true;
    }

    public int CaptureSnapshot() => storedPlasma;

    public void RestoreSnapshot(int snapshot) => storedPlasma = snapshot;
}

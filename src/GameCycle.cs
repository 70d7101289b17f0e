/*
 * Drives the turn structure: each cycle grants three conversions. Ending a cycle costs one plasma
 * and either declares victory when the core has reached its goal or starts the next cycle with
 * rerolled world resonances. At each cycle start it snapshots the player, the core, the action
 * count, the cycle number and every world, and retry restores all of them so the cycle is replayed
 * from its beginning.
 */
using UnityEngine;

public class GameCycle : MonoBehaviour
{
    private const int ActionsPerCycle = 3;
 
    [SerializeField] private MainMenu mainMenu;
    [SerializeField] private PlayerResources playerResources;
    [SerializeField] private PlasmaCore plasmaCore;
    [SerializeField] private WorldResources[] worlds;
    [SerializeField] private int cycleNumber = 1;
    [SerializeField] private int actionsRemaining = ActionsPerCycle;
 
    private bool hasWon;
    private PlayerResourcesSnapshot playerSnapshot;
    private WorldResourcesSnapshot[] worldSnapshots;
    private int coreSnapshot;
    private int actionsSnapshot;
    private int cycleNumberSnapshot;
 
    public bool HasWon => hasWon;
 
    public bool IsGameplayActive =>
        mainMenu == null || mainMenu.State == MainMenu.GameState.Game;
    private void Awake()
    {
        RollResonances();
        CaptureCycleSnapshot();
    }
    public int ActionsRemaining => actionsRemaining;
 
    public int CycleNumber => cycleNumber;
 
    /// <summary>
    /// Only a successful world conversion uses up an action; a refused one leaves actionsRemaining
    /// unchanged.
    /// </summary>
    public bool TryConvert(WorldResources world, PlayerResources player, ResourceType inputType)
    {
        if (!IsGameplayActive || hasWon || actionsRemaining <= 0)
            return false;
        if (!world.TryConvert(player, inputType))
            return false;
 
        actionsRemaining--;
        return true;
    }
 
    public bool TryEndCycle(PlayerResources player)
    {
        // The plasma is spent before the goal check, so the end-cycle cost applies even on the
        // winning turn: with the core at 6 of 6 and 1 P held, the player drops to 0 P and hasWon
        // is set.
        if (!IsGameplayActive || hasWon || !player.TrySpend(ResourceType.Plasma))
            return false;
 
        if (plasmaCore.StoredPlasma >= plasmaCore.Goal)
        {
            hasWon = true;
            return true;
        }
 
        actionsRemaining = ActionsPerCycle;
        cycleNumber++;
        RollResonances();
        CaptureCycleSnapshot();
        return true;
    }
 
    public bool TryRetryCycle()
    {
        if (!IsGameplayActive || hasWon)
            return false;

        playerResources.RestoreSnapshot(playerSnapshot);
        plasmaCore.RestoreSnapshot(coreSnapshot);
        actionsRemaining = actionsSnapshot;
        cycleNumber = cycleNumberSnapshot;
        // worldSnapshots is sized from worlds at capture time, so the worlds array must keep the
        // same length between capture and restore.
        for (int index = 0; index < worlds.Length; index++)
            worlds[index].RestoreSnapshot(worldSnapshots[index]);

        return true;
    }
 
    private void RollResonances()
    {
        foreach (WorldResources world in worlds)
            world.RollResonance();
    }

    private void CaptureCycleSnapshot()
    {
        playerSnapshot = playerResources.CaptureSnapshot();
        coreSnapshot = plasmaCore.CaptureSnapshot();
        actionsSnapshot = actionsRemaining;
        cycleNumberSnapshot = cycleNumber;
        worldSnapshots = new WorldResourcesSnapshot[worlds.Length];
        for (int index = 0; index < worlds.Length; index++)
            worldSnapshots[index] = worlds[index].CaptureSnapshot();
    } 
}

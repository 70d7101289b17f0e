using TMPro;
using UnityEngine;

/// <summary>
/// The gameplay HUD: the player's counts, the cycle and the trades left, with the handlers of the
/// «Завершить цикл» and retry buttons, which a button cannot call on GameCycle directly.
/// </summary>
public class ResourcesHud : MonoBehaviour
{
    /// <summary>Mirrors GameCycle's actions per cycle, for the "of 3" in the HUD.</summary>
    private const int ActionsPerCycle = 3;

    [SerializeField]
    private PlayerResources playerResources;

    [SerializeField]
    private GameCycle gameCycle;

    [SerializeField]
    private WorldPanel worldPanel;

    [SerializeField]
    private WorldSelector worldSelector;

    [SerializeField]
    private EndingSequence endingSequence;

    [SerializeField]
    private TMP_Text resourcesText;

    [SerializeField]
    private TMP_Text cycleText;

    private void Start()
    {
        Refresh();
    }

    public void Refresh()
    {
        // Same order as PlayerResources lists its counts.
        resourcesText.text =
            WorldPanel.GetResourceLabel(ResourceType.Liquid) + " " + playerResources.Liquid + "   " +
            WorldPanel.GetResourceLabel(ResourceType.Gas) + " " + playerResources.Gas + "   " +
            WorldPanel.GetResourceLabel(ResourceType.Structure) + " " + playerResources.Structure + "   " +
            WorldPanel.GetResourceLabel(ResourceType.Plasma) + " " + playerResources.Plasma;
        cycleText.text = "Цикл " + gameCycle.CycleNumber + " · Обмены: " + gameCycle.ActionsRemaining + " / " + ActionsPerCycle;
    }

    public void EndCycle()
    {
        if (!gameCycle.TryEndCycle(playerResources))
        {
            return;
        }

        PrimalmatterAudio.Click();
        Refresh();
        // Resets the panel's buttons and shows the new resonances; after a win it hides the panel.
        worldPanel.Refresh();
        if (gameCycle.HasWon)
        {
            // EndingSequence waits until the camera is back at the overview, so an ending begun while
            // approached needs the flight back first.
            worldSelector.ReturnToOverview();
            endingSequence.Play();
        }
    }

    public void RetryCycle()
    {
        if (!gameCycle.TryRetryCycle())
        {
            return;
        }

        PrimalmatterAudio.Click();
        Refresh();
        worldPanel.Refresh();
    }
}

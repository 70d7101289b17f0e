/*
 * Plays the victory ending once. Play checks the GameCycle win flag, hides the victory panel and
 * starts a coroutine. The coroutine waits for the world selector to reach its overview, hides the
 * gameplay objects and holds a black overlay for two seconds. It then hides every world and
 * flashes white with the final sound and background reveal, and after 0.2 seconds removes the
 * overlay and shows the victory panel again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EndingSequence : MonoBehaviour
{
    [SerializeField] private WorldSelector worldSelector;
    [SerializeField] private Image endingOverlay;
    [SerializeField] private GameObject victoryPanel;
    [SerializeField] private GameObject[] worlds;
    [SerializeField] private GameObject[] gameplayElements;
 
    private bool hasStarted;
 
    public void Play()
    {
        // hasStarted turns later calls into no-ops, so only one ending coroutine can run per
        // component.
        if (hasStarted || !Object.FindAnyObjectByType<GameCycle>().HasWon)
            return;
 
        hasStarted = true;
        victoryPanel.SetActive(false);
        StartCoroutine(PlayEnding());
    }
 
    private IEnumerator PlayEnding()
    {
        yield return new WaitUntil(() => worldSelector.IsAtOverview);
 
        foreach (GameObject element in gameplayElements)
            element.SetActive(false);
 
        endingOverlay.gameObject.SetActive(true);
        endingOverlay.color = Color.black;
 
        Debug.Log("Темнота");
        yield return new WaitForSeconds(2f);
 
        foreach (GameObject world in worlds)
        {
            world.SetActive(false);
        }
 
        endingOverlay.color = Color.white;
        PrimalmatterAudio.FinalCompleted();
        worldSelector.GetComponent<PrimordialBackground>()?.RevealUniverse();
        Debug.Log("Вспышка");
 
        yield return new WaitForSeconds(0.2f);
 
        endingOverlay.gameObject.SetActive(false);
        victoryPanel.SetActive(true);
        Debug.Log("Новая Вселенная");
    }
}

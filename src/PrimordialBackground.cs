using UnityEngine;

/// <summary>
/// The camera's backdrop: plain dark space until the ending reveals the new universe as the galaxy
/// skybox. GalaxySkybox adds it to the World scene's camera at runtime.
/// </summary>
public class PrimordialBackground : MonoBehaviour
{
    private Camera backgroundCamera;

    private void Awake()
    {
        backgroundCamera = GetComponent<Camera>();
        backgroundCamera.clearFlags = CameraClearFlags.SolidColor;
        backgroundCamera.backgroundColor = Color.black;
    }

    /// <summary>Called by EndingSequence during the white flash.</summary>
    public void RevealUniverse()
    {
        RenderSettings.skybox = Resources.Load<Material>("GalaxySkybox");
        backgroundCamera.clearFlags = CameraClearFlags.Skybox;
    }
}

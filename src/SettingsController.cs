using UnityEngine;

/// <summary>
/// The settings popup: its buttons switch sound and music in the profile and have the
/// SoundsManager apply them.
/// </summary>
public class SettingsController : MonoBehaviour
{
    public GameController GameController;
    public SoundsManager SoundsManager;

    public void ToggleSound()
    {
        BaseProfile.instance.soundEnabled = !BaseProfile.instance.soundEnabled;
        SoundsManager.ToggleSounds();
    }

    public void ToggleMusic()
    {
        BaseProfile.instance.musicEnabled = !BaseProfile.instance.musicEnabled;
        SoundsManager.ToggleSounds();
    }

    public void Close()
    {
        GameController.Blur.enabled = false;
        gameObject.SetActive(false);
    }
}

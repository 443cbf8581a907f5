using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On each world button: its lock state and the fill that shows the progress to the next world.
/// </summary>
public class ButtonsController : MonoBehaviour
{
    public Image FillImage;

    public bool LockState { get; private set; }

    public void ButtonLock()
    {
        LockState = true;
    }

    public void ButtonUnlock()
    {
        LockState = false;
    }

    public void ShowFill()
    {
        FillImage.gameObject.SetActive(true);
    }

    public void HideFill()
    {
        FillImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// percent runs from 0 to 100.
    /// </summary>
    public void Fill(float percent)
    {
        FillImage.fillAmount = percent / 100f;
    }
}

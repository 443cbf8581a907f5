/*
 * Controls the shop, settings, wiki and progress buttons and the row of level buttons on the main
 * canvas. ShowLevelsButtons reads the open-cell count from the profile, unlocks buttons up to that
 * index, and shows only the first locked button with a progress fill. SetButtonVisible and
 * SetButtonEnabled route requests per button and send Levels with true through ShowLevelsButtons.
 * Start hides the upgrade shop button when the profile's start version is 4 or higher.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UICanvasController : MonoBehaviour
{
	public GameObject MultiplierIcon;

	public Button CatShopButton;
	public Button UpgradeShopButton;
	public Button CrystalShopButton;
	public Button SettingsButton;
	public Button MagnetoButton;
	public Button WikiButton;
	public Button ProgressButton;

	/// <summary>
	/// Indexed with j - 1 alongside LevelsButtons[j], so this array and LevelsButtonsImages need at
	/// least LevelsButtons.Length - 1 entries.
	/// </summary>
	public GameObject[] SkeletonButtons;

	public SettingsController SettingsPopup;
	public GameObject CrystalShopPopup;
	public UpgradeShopPopup UpgradeShopPopup;
	public CatShopPopup CatShopPopup;

	public WikiController Wiki;

    public Color AlphaColor;
    public Color NormalColor;

    /// <summary>
    /// Index 0 is left out of the loop in ShowLevelsButtons and is always shown and unlocked at its
    /// end.
    /// </summary>
    public GameObject[] LevelsButtons;
    public Image[] LevelsButtonsImages;
	public Transform LevelButtonGlow;
	// Use this for initialization
	void Start () {
		if(BaseProfile.instance.playerAppStartVersion >=  4)
        UpgradeShopButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Returns 7 - openedInWorld for the first locked button. If i reaches LevelsButtons.Length - 1
	/// or more, every button is unlocked and it returns 0.
	/// </summary>
	public int ShowLevelsButtons()
	{
		int closeCatsInPage = 0;
		int i = BaseProfile.instance.isTransitionOpen; //количество открытых ячеек
		Debug.Log(i);
		// Becomes true once the first locked button has been given its fill; every later locked
		// button is hidden.
		bool onlyOneTime = false;

        for(int j = 1; j < LevelsButtons.Length; j++)
        {
            // For example, with i = 2 and five buttons: buttons 1 and 2 unlock, button 3 shows
            // locked with a fill, and button 4 is hidden.
            if (i >= j)
            {
                LevelsButtons[j].gameObject.SetActive(true);
                LevelsButtons[j].GetComponent<ButtonsController>().ButtonUnlock();
                LevelsButtons[j].GetComponent<ButtonsController>().HideFill();
                // The level image is turned on only when the button's first child is inactive, but
                // its color is set either way.
                if(!LevelsButtons[j].transform.GetChild(0).gameObject.activeSelf)
                {
                    LevelsButtonsImages[j - 1].gameObject.SetActive(true);
                }
                SkeletonButtons[j - 1].gameObject.SetActive(false);

                LevelsButtons[j].GetComponent<Image>().color = NormalColor;
                LevelsButtonsImages[j - 1].color = NormalColor;
            }
            else
            {
                LevelsButtons[j].GetComponent<ButtonsController>().HideFill();
                LevelsButtons[j].GetComponent<ButtonsController>().ButtonLock();
                LevelsButtonsImages[j - 1].gameObject.SetActive(false);
                SkeletonButtons[j - 1].gameObject.SetActive(true);
               
                LevelsButtons[j].GetComponent<Image>().color = AlphaColor;
                LevelsButtonsImages[j - 1].color = AlphaColor;
                LevelsButtons[j].GetComponent<Animator>().SetBool("Disable", true);
                if (!onlyOneTime)
                {
                    onlyOneTime = true;
                    LevelsButtons[j].gameObject.SetActive(true);
                    LevelsButtons[j].GetComponent<ButtonsController>().ShowFill();
                    int openedInWorld = BaseProfile.instance.catsOpened + 1;
                    // Wraps the count into 1..6 while the fill is measured out of 7. For example,
                    // catsOpened 8 gives openedInWorld = 3, a return value of 4 and a fill of
                    // round(3 / 7 * 100) = 43; the highest possible fill is 86.
                    while (openedInWorld > 6)
                    {
                        openedInWorld -= 6;
                    }
					closeCatsInPage = 7 - openedInWorld;
                    LevelsButtons[j].GetComponent<ButtonsController>().Fill(Mathf.Round(((openedInWorld) / 7.0f) * 100));
                }
                else
                {
                    LevelsButtons[j].SetActive(false);
                }
            }

        }

		LevelsButtons[0].SetActive(true);
        LevelsButtons[0].GetComponent<ButtonsController>().ButtonUnlock();
		// The glow shows only when at least one cell is open.
		LevelButtonGlow.gameObject.SetActive(i>0);
        return closeCatsInPage;
    }

	public void SetButtonVisible(UIButtons button, bool state)
	{
		switch(button)
		{
			case UIButtons.CatShop:
				CatShopButton.gameObject.SetActive(state);
				break;
			case UIButtons.Levels:
			// True rebuilds the whole row through ShowLevelsButtons instead of toggling it. False
			// hides every level button, including index 0.
			if(state)
			{
				ShowLevelsButtons();
			}
			else
			{
				foreach (var levelsButton in LevelsButtons)
                {
                    levelsButton.gameObject.SetActive(state);
                }
			}
				break;
			case UIButtons.Magneto:
				// Magneto has no action in either method.
				break;
			case UIButtons.Settings:
				SettingsButton.gameObject.SetActive(state);
				break;
			case UIButtons.Upgrades:
				UpgradeShopButton.gameObject.SetActive(state);
				break;
			case UIButtons.Wiki:
				WikiButton.gameObject.SetActive(state);
				break;
			case UIButtons.CrystalShop:
				CrystalShopButton.gameObject.SetActive(state);
				break;
			case UIButtons.Progress:
				ProgressButton.gameObject.SetActive(state);
				break;
		}
	}

	public void SetButtonEnabled(UIButtons button, bool state)
	{
		switch(button)
		{
			case UIButtons.CatShop:
				CatShopButton.enabled = state;
				break;
			case UIButtons.Levels:
				// True routes to ShowLevelsButtons instead of setting Button.enabled. False
				// disables the Button component on every level button without hiding it.
				if(state)
				{
					ShowLevelsButtons();
				}
                else
                {
                    foreach (var levelsButton in LevelsButtons)
                    {
                        levelsButton.GetComponent<Button>().enabled = state;
                    }
                }
				break;
			case UIButtons.Magneto:
				break;
			case UIButtons.Settings:
				SettingsButton.enabled = state;
				break;
			case UIButtons.Upgrades:
				UpgradeShopButton.enabled = state;
				break;
			case UIButtons.Wiki:
				WikiButton.enabled = state;
				break;
			case UIButtons.CrystalShop:
				CrystalShopButton.enabled = state;
				break;
			case UIButtons.Progress:
				ProgressButton.enabled = state;
				break;
		}
	}
}

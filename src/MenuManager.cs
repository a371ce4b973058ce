/*
 * Scene singleton behind the menu: it opens the review and stage popups, shows a Unity Ads video
 * when one is ready, and on the stage end button ends the stage in GameMaster before showing the
 * menu again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class MenuManager : MonoBehaviour
{
    private static MenuManager instance;
    public static MenuManager getInstance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(MenuManager)) as MenuManager;
            }
            return instance;
        }
    }

    [SerializeField] private GameObject objMenu;
    [SerializeField] private GameObject objReviewPopup;
    [SerializeField] private GameObject objStagePopup;
    [SerializeField] private Text textStagePopup;

    public void LoadEndGameAd()
    {
        // IsReady guards Show, so with no loaded ad for the "video" placement the call does
        // nothing.
        if (Advertisement.IsReady("video"))
        {
            Advertisement.Show("video");
        }
    }

    public void ShowReviewPopup()
    {
        objReviewPopup.SetActive(true);
    }

    // The popup before a stage; its start button calls GameMaster.StartNextStage.
    public void OnClickPopupItemButton(int stage, int step)
    {
        // e.g. stage 3, step 7 reads "Stage 3-7".
        textStagePopup.text = string.Format("Stage {0}-{1}", stage, step);
        objStagePopup.SetActive(true);
    }

    public void OnClickStageEndButton()
    {
        GameMaster.getInstance.EndStage();
        objMenu.SetActive(true);
    }
}

/*
 * Runs the title scene's startup. It picks a language from saved preferences or the device
 * language, then shows a localized loading label. Korean users who have not yet agreed first see a
 * two-checkbox agreement frame; everyone else goes straight to loading MainScene. Once both boxes
 * are ticked, the acceptance is saved and the same loading coroutine starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Title : MonoBehaviour
{
    [SerializeField] private Image imageLoadingBar;
    [SerializeField] private Text textNowLoading;
    [SerializeField] private GameObject objAgreementFrame;
    /// <summary>
    /// Needs at least two entries: indices 0 and 1 are the two marks the agreement requires.
    /// </summary>
    [SerializeField] private GameObject[] objAgreementMarks;

    private void Start()
    {
        // 언어설정이 되어있는지 확인. -1 : 
        // SystemLanguage = Korean 일경우에만 리턴 아니면 English
        DataMaster.LanguageType setType = DataMaster.LanguageType.English;
        // -1 means no language has been saved. A stored value is cast straight to the enum, so a
        // number with no matching case gets the English default label below.
        var getLanguage = PlayerPrefs.GetInt("Language", -1);
        if (getLanguage == -1)
        {
            if(Application.systemLanguage == SystemLanguage.Korean )
            {
                setType = DataMaster.LanguageType.Korean;
            }
        }
        else
        {
            setType = (DataMaster.LanguageType)getLanguage;
        }
        

        var isAgree = PlayerPrefs.GetInt("Agreement", 0);

        // Example: nothing saved, device in Korean and Agreement still 0 gives Korean and true.
        // Any other language skips the agreement even if it was never accepted.
        bool isShowAgreement = setType == DataMaster.LanguageType.Korean && isAgree == 0;

        switch(setType)
        {
            case DataMaster.LanguageType.English:
                textNowLoading.text = "Now loading";
                break;
            case DataMaster.LanguageType.Korean:
                textNowLoading.text = "로딩 중";
                break; 
            case DataMaster.LanguageType.ChineseSm:
                textNowLoading.text = "正在加载";
                break;
                
            case DataMaster.LanguageType.ChineseTr:
                textNowLoading.text = "正在加載";
                break;
            case DataMaster.LanguageType.Japanese:
                textNowLoading.text = "ローディング中";
                break;

            case DataMaster.LanguageType.Spanish:
                textNowLoading.text = "Cargando";
                break;
            case DataMaster.LanguageType.Portuguese:
                textNowLoading.text = "Carregando";
                break;
            case DataMaster.LanguageType.Russian:
                textNowLoading.text = "Загрузка";
                break;
            case DataMaster.LanguageType.Italian:
                textNowLoading.text = "Caricamento in corso";
                break;
            case DataMaster.LanguageType.German:
                textNowLoading.text = "Lade";
                break;
            case DataMaster.LanguageType.French:
                textNowLoading.text = "Chargement";
                break;
            case DataMaster.LanguageType.Indonesian:
                textNowLoading.text = "Sedang mengunduh";
                break;
            case DataMaster.LanguageType.Thai:
                textNowLoading.text = "กำลังโหลด";
                break;
            case DataMaster.LanguageType.Arabic:
                textNowLoading.text = "يتم التحميل الآن";
                break;
            case DataMaster.LanguageType.Vietnamese:
                textNowLoading.text = "Đang tải";
                break;
            default:
                textNowLoading.text = "Now loading";
                break;
        }

        if (isShowAgreement)
        {
            objAgreementFrame.SetActive(true);
            // Both marks start off, so the user must tick each one.
            objAgreementMarks[0].SetActive(false);
            objAgreementMarks[1].SetActive(false);
        }
        else
        {
            objAgreementFrame.SetActive(false);
            StartCoroutine(NextScene());
        }
    }

    IEnumerator NextScene()
    {
        // Holds the title for one second before loading begins.
        yield return new WaitForSeconds(1f);

        var delay = new WaitForSeconds(0.5f);

        AsyncOperation async = SceneManager.LoadSceneAsync("MainScene");

        while (!async.isDone)
        {
            yield return delay;

            // The bar updates only every half second, and with the noted 0.9 cap it reaches about
            // 0.45 inside the loop.
            imageLoadingBar.fillAmount = async.progress * 0.5f; //max == 0.9f
        }

        // Snaps to exactly half once the load finishes, so the bar never fills past 0.5 here.
        imageLoadingBar.fillAmount = 0.5f;

        yield return null;
    }

    public void OnClickedAgreementOKButton(int index)
    {
        // Only indices 0 and 1 are valid; anything else is ignored.
        if(index > 1 || index < 0) { return; }

        // Each click toggles the mark, so a second click on the same box clears it.
        objAgreementMarks[index].SetActive(!objAgreementMarks[index].activeSelf);

        if(objAgreementMarks[0].activeSelf && objAgreementMarks[1].activeSelf)
        {
            // Saving 1 makes later launches skip the agreement, because Start only shows it while
            // this key is 0.
            PlayerPrefs.SetInt("Agreement", 1);
            objAgreementFrame.SetActive(false);
            StartCoroutine(NextScene());
        }
    }

    
}

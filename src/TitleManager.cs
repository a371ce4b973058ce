/*
 * Animates the title screen: on start it begins a looping eye-blink coroutine and initializes the
 * shooting star effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TitleManager : MonoBehaviour
{
    [SerializeField] private GameObject objTitleEyeBlink;
    [SerializeField] private ShootingStarRandomizer titleShootingStar;


    private void Start() 
    {
        Init();
    }

    private void Init()
    {
        StartCoroutine(PlayBlinkEye());
        titleShootingStar.Init();
    }

    //title 눈 깜빡이기
    IEnumerator PlayBlinkEye()
    {
        while (gameObject.activeSelf && objTitleEyeBlink)
        {
            // Range(1, 10) on ints yields 1 to 9, so each half-second tick hides the eye with a
            // one-in-nine chance.
            objTitleEyeBlink.SetActive(!(UnityEngine.Random.Range(1, 10) == 1));

            yield return new WaitForSeconds(0.5f);
        }
    }

}

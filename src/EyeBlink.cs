/*
 * Blinks an eye object by showing or hiding it at random every 0.75 seconds until the object is
 * gone.
 */
using UnityEngine;
using System.Collections;

public class EyeBlink : MonoBehaviour
{

    [SerializeField]
    GameObject objEye;

    void Start()
    {
    }

    public void StartBlink()
    {
        StartCoroutine(PlayBlinkEye());
    }

    IEnumerator PlayBlinkEye()
    {
        WaitForSeconds delay = new WaitForSeconds(0.75f);

        while (objEye)
        {
            // Range(1, 10) on ints returns 1 to 9, so the eye shows on about 1 tick in 9.
            objEye.SetActive(Random.Range(1, 10) == 1);
            yield return delay;
        }
    }
}

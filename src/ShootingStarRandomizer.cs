/*
 * Loops a shooting star: it hides the star, waits a random delay, places it at startX at a random
 * height, and slides it in a straight line to endX, fallY lower, over moveTime seconds. Init stops
 * any running loop first, so only one runs.
 */
using System.Collections;
using UnityEngine;

public class ShootingStarRandomizer : MonoBehaviour
{
    [SerializeField] private GameObject objShootingStar;
    [SerializeField] private float startX = 4f;
    [SerializeField] private float endX = -4f;
    [SerializeField] private float minY = 1f;
    [SerializeField] private float maxY = 4f;
    [SerializeField] private float fallY = 2f;
    [SerializeField] private float moveTime = 0.8f;
    [SerializeField] private float minDelay = 2f;
    [SerializeField] private float maxDelay = 6f;

    public void Init()
    {
        StopAllCoroutines();
        StartCoroutine(PlayShootingStar());
    }

    // The star crosses the title at a random height, then waits a random time.
    IEnumerator PlayShootingStar()
    {
        while (true)
        {
            objShootingStar.SetActive(false);
            yield return new WaitForSeconds(Random.Range(minDelay, maxDelay));

            Vector3 from = new Vector3(startX, Random.Range(minY, maxY), 0f);
            // With the defaults, a height of 3 gives a path from (4, 3) to (-4, 1).
            Vector3 to = new Vector3(endX, from.y - fallY, 0f);
            objShootingStar.transform.localPosition = from;
            objShootingStar.SetActive(true);

            // Time.deltaTime follows Time.timeScale, so a time scale of 0 holds the star in place.
            for (float t = 0f; t < moveTime; t += Time.deltaTime)
            {
                objShootingStar.transform.localPosition = from + (to - from) * (t / moveTime);
                yield return null;
            }
        }
    }
}

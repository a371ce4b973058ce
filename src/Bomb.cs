/*
 * Keeps the set of balls inside a bomb's trigger area and toggles their area highlight. InitBomb
 * clears the set, moves the area onto the bomb ball and activates it. Trigger events then add live
 * balls on layer 8 and remove leaving ones, and AddBombArea can add more directly. Callers read
 * the set through GetBombAreaBalls and finish with ClearBallList, which hides the highlight and
 * deactivates the area.
 */
using UnityEngine;
using System.Collections.Generic;

public class Bomb : MonoBehaviour {

    /// <summary>
    /// Scratch reference reused by both trigger handlers.
    /// </summary>
    private Ball ball;
    private Ball syncBomb;
	private List<Ball> bombAreaBalls = new List<Ball>();

	void OnTriggerEnter2D (Collider2D col) {

		if(col.gameObject.layer == 8)
		{
            // Dead balls and duplicates are not added.
            ball = col.gameObject.GetComponent<Ball>();

            // 폭탄 반경에 볼이 들어옴
            if (ball && !bombAreaBalls.Contains(ball) && !ball.IsDead)
            {
                bombAreaBalls.Add(ball);
            }
		}
	}

	void OnTriggerExit2D (Collider2D col) {

        if (col.gameObject.layer == 8)
        {
            ball = col.gameObject.GetComponent<Ball>();

            // 폭탄 반경에서 볼이 나감
            if (ball && bombAreaBalls.Contains(ball))
            {
                // A leaving ball loses its glow before it is removed.
                ball.HideGlowEffect();
                bombAreaBalls.Remove(ball);
            }
        }
    }

	public void ClearBallList()
	{
		// Highlights are hidden before the list is cleared; otherwise balls still inside would
		// keep glowing.
		HideBombArea();
		bombAreaBalls.Clear();
        gameObject.SetActive(false);
	}

	public void ShowBombArea()
	{
	    for (int i = 0; i < bombAreaBalls.Count; i++)
	    {
	        bombAreaBalls[i].ShowBombArea();
	    }
	}

    public void AddBombArea(Ball ball)
    {
        // Unlike trigger entry, this makes no IsDead check.
        if (ball && !bombAreaBalls.Contains(ball))
        {
            bombAreaBalls.Add(ball);
        }
    }

    public void HideBombArea()
	{
        for (int i = 0; i < bombAreaBalls.Count; i++)
        {
            bombAreaBalls[i].HideBombArea();
        }
	}

	public void InitBomb(Ball ball)
	{
		bombAreaBalls.Clear();
		syncBomb = ball;
        gameObject.transform.position = syncBomb.transform.position;
		gameObject.SetActive(true);
	}

	public Ball[] GetBombAreaBalls()
	{
		// Returns a copy, so callers can act on the balls while trigger events keep changing the
		// list.
		Ball[] balls = new Ball[bombAreaBalls.Count];
		bombAreaBalls.CopyTo(balls);
		return balls;
	}

    public int GetBombAreaBallsCount()
    {
        return bombAreaBalls.Count;
    }

	public Ball GetSyncBall()
	{
		return syncBomb;
	}
}

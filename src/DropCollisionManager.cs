/*
 * Forwards 2D collisions with objects on layer 8 to the game manager, but only for balls whose
 * type is Drop. Contacts that start are reported through OnColEnterDropBall and contacts that end
 * through OnColExitDropBall.
 */
using UnityEngine;

public class DropCollisionManager : MonoBehaviour
{
    private Ball ball;

    void Start()
    {
    }


    void OnCollisionEnter2D(Collision2D coll)
    {
        // Only layer 8 is handled; contacts with any other layer are ignored here.
        if (coll.gameObject.layer == 8)
        {
            // The field is overwritten on every qualifying contact, so it holds only the most
            // recent ball and is not a per-contact record.
            ball = coll.gameObject.GetComponent<Ball>();

            if (ball.BallType == DataMaster.BallType.Drop)
            {
                GameMaster.getInstance.OnColEnterDropBall(ball);
            }
        }
    }

    void OnCollisionExit2D(Collision2D coll)
    {
        if (coll.gameObject.layer == 8)
        {
            ball = coll.gameObject.GetComponent<Ball>();

            if (ball.BallType == DataMaster.BallType.Drop)
            {
                GameMaster.getInstance.OnColExitDropBall(ball);
            }
        }
    }
}

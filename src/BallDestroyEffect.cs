/*
 * Colours a particle effect after the destroyed ball's type and returns its GameObject to the
 * given GameObjectPool. It is returned either after the serialized delay or at once through
 * DestroyEffect. StartDestroyEffect must run first, since it stores the pool that both return
 * paths push into.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BallDestroyEffect : MonoBehaviour {

    [SerializeField]
    private ParticleSystem particle;
    [SerializeField]
    private float time;

    private GameObjectPool pool;

    void Start () {
		
	}

    public void StartDestroyEffect(GameObjectPool pool, DataMaster.BallType ballType)
    {
        if (!gameObject.activeSelf) return;

        this.pool = pool;

        // MainModule is a handle onto the particle system, so setting startColor through the local
        // changes the system itself.
        var main = particle.main;
        
        switch (ballType)
        {
            case DataMaster.BallType.Blue:
                main.startColor = new Color(97/255.0f, 175/255.0f, 245/255.0f); // 파랑
                break;
            case DataMaster.BallType.Green:
                main.startColor = new Color(0.5f, 210/255.0f, 0.1f); // 초록
                break;
            case DataMaster.BallType.Puple:
                main.startColor = new Color(210/255.0f, 100/255.0f, 245/255.0f); // 보라
                break;
            case DataMaster.BallType.Red:
                main.startColor = new Color(235/255.0f, 76/255.0f, 138/255.0f); // 빨강
                break;
            case DataMaster.BallType.Yellow:
                main.startColor = new Color(255/255.0f, 222/255.0f, 113/255.0f); // 노랑
                break;
            case DataMaster.BallType.Rock:
                main.startColor = new Color(125/255.0f, 125/255.0f, 125/255.0f); // 회색
                break;
            // Other types, bosses and bombs included, use white.
            default:
                main.startColor = Color.white;
                break;
        }

        // A running timer is stopped first, so a restarted effect waits the full delay again and
        // is pushed once.
        StopAllCoroutines();
        StartCoroutine(PlayDestroyEffect(time));
    }

    public void DestroyEffect()
    {
        // The active check keeps an already returned effect from being pushed again.
        if (!gameObject.activeSelf) return;

        pool.Push(gameObject);
    }

    private IEnumerator PlayDestroyEffect(float delay)
    {
        yield return new WaitForSeconds(delay);
        pool.Push(gameObject);
    }
}

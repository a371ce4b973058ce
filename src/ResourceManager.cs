/*
 * Scene singleton holding sprites assigned in the Inspector for other code to read; arrays sized
 * by BallType.End or BombType.End have one slot per colour or per bomb type.
 */
using UnityEngine;

public class ResourceManager : MonoBehaviour
{
    private static ResourceManager instance;
    public static ResourceManager getInstance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(ResourceManager)) as ResourceManager;
            }
            return instance;
        }
    }

    // by colour
    public Sprite[] ballSprites = new Sprite[(int)DataMaster.BallType.End];
    /// <summary>
    /// The sizes given here are only defaults for a new component; Unity fills serialized arrays
    /// from the scene data.
    /// </summary>
    public Sprite[] ballFrontSprites = new Sprite[(int)DataMaster.BallType.End];
    public Sprite[] ballGlowSprites = new Sprite[(int)DataMaster.BallType.End];
    public Sprite[] ballUFOSprites = new Sprite[(int)DataMaster.BallType.End];
    public Sprite[] ballUFOFrontSprites = new Sprite[(int)DataMaster.BallType.End];
    public Sprite ballUFOGlowSprite;
    public Sprite ballCoverA;
    public Sprite ballCoverB;
    public Sprite ballLinkSprite;

    /// <summary>
    /// One sprite per BombType: 0 BombS, 1 BombM, 2 BombL.
    /// </summary>
    public Sprite[] bombSprites = new Sprite[(int)DataMaster.BombType.End];
    public Sprite bombGlowSprite;
    public Sprite itemBombSprite;

    public Sprite bossSprite;
    public Sprite bossFrontSprite;
    public Sprite bossGlowSprite;
    public Sprite bossHitSprite;
    // BombL, BombM, others
    public Sprite[] bossShieldSprites = new Sprite[3];
    // body, front, hit
    public Sprite[] bigBossSprites = new Sprite[3];

    // by hp
    public Sprite[] rockSprites = new Sprite[3];
    // 3 seeds x 3 growth stages
    public Sprite[] flowerBallSprites = new Sprite[9];
    public Sprite[] flowerGroundSprites = new Sprite[3];
    public Sprite seedBallSprite;

    // digits 0-9
    public Sprite[] countSprites = new Sprite[10];
    public Sprite[] groundSprites = new Sprite[3];
    public Sprite normalModeBG;
    public Sprite rankModeBG;
}

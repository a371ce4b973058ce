/*
 * Drives one ball object through its game roles: coloured ball, bomb, boss, big boss, rock, drop,
 * link and UFO. Each Init method first calls Init to clear the previous role's state, coroutines
 * and effects, then sets the type, sprites, sprite scale, collider radii, rigidbody mode and a
 * sorting depth. Damage lowers hp and swaps sprites or plays effects by type. Mark, glow and
 * bomb-area calls move the renderers between three sorting bands: default, front and focus. The
 * destroy methods play an animation and, after 0.33 s, hand the ball to GameMaster.ReturnBall.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Ball : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer spriteBall;
    [SerializeField]
    private SpriteRenderer spriteBallFront;
    [SerializeField]
    private SpriteRenderer spriteMark;
    [SerializeField]
    private SpriteRenderer spriteMarkBack;
    [SerializeField]
    private SpriteRenderer spriteLine;
    [SerializeField]
    private SpriteRenderer spriteGlow;

    /// <summary>
    /// col is the physical body collider. checkCol is a second circle, slightly larger for ordinary
    /// balls (0.45 against 0.4), which BlockTouchBall switches off for a moment.
    /// </summary>
    [SerializeField]
    private CircleCollider2D col;
    [SerializeField]
    private CircleCollider2D checkCol;
    [SerializeField]
    private Rigidbody2D rigid;

    [SerializeField]
    private Animator aniHitBall;
    [SerializeField]
    private Animator aniDestroyBall;
    [SerializeField]
    private Animator aniDestroyCoinBall;
    [SerializeField]
    private Animator aniDestroyJelly;

    private Transform transform;
    /// <summary>
    /// Target of the connecting line. While it is set, FixedUpdate re-aims and stretches spriteLine
    /// toward it. UnMarkBall and Init clear it.
    /// </summary>
    private GameObject objLineTarget;

    private DataMaster.BallType ballType;
    public DataMaster.BallType BallType
    {
        get { return ballType; }
        set { ballType = value; }
    }

    private DataMaster.BombType bombType;
    public DataMaster.BombType BombType
    {
        get { return bombType; }
        set { bombType = value; }
    }

    /// <summary>
    /// Last distance to objLineTarget, used by FixedUpdate for both the line's length and its
    /// offset.
    /// </summary>
    private float dist;
    /// <summary>
    /// Base sorting depth, ballIndex * 3 + 10, so each ball owns three consecutive orders for glow,
    /// body and front.
    /// </summary>
    private int depthTemp;
    /// <summary>
    /// Sorting base used while marked, computed the same way from the mark index.
    /// </summary>
    private int focusIndex;
    private int ballNum;
    public int BallNum
    {
        get { return ballNum; }
    }

    /// <summary>
    /// Set only by InitBombItem after InitBomb, which tells the item bomb apart from ordinary bombs
    /// that share BallType.Bomb.
    /// </summary>
    private bool isItemBomb;

    private int seedIndex;
    public int SeedIndex
    {
        get { return seedIndex; }
    }

    /// <summary>
    /// Set by InitUFO from the clamped sprite index; Init sets it to End.
    /// </summary>
    private DataMaster.BallType ufoType;
    public DataMaster.BallType UFOType
    {
        get { return ufoType; }
    }

    /// <summary>
    /// Remaining layers, read per type: cover for coloured balls, shield for a boss, sprite stage
    /// for Rock and Drop. Init sets it to 0.
    /// </summary>
    private int hp;
    public int Hp
    {
        get { return hp; }
    }

    private bool isDead;
    public bool IsDead { get { return isDead; } }

    private bool isMarked;
    public bool IsMarked { get { return isMarked; } }

    private void SelectBallType(DataMaster.BallType type)
    {
        // The enum's integer value indexes three parallel sprite arrays, so those arrays must
        // follow the enum order of the colour types.
        int intType = Convert.ToInt32(type);
        ballType = type;
        spriteBall.sprite = ResourceManager.getInstance.ballSprites[intType];
        spriteBallFront.sprite = ResourceManager.getInstance.ballFrontSprites[intType];
        spriteGlow.sprite = ResourceManager.getInstance.ballGlowSprites[intType];
    }

    /// <summary>
    /// Shared reset run first by every Init method. It runs before ballType is assigned, so
    /// ballType still holds the previous role. The glow is therefore hidden with force: without it,
    /// a ball reused after being a Bomb would keep its glow.
    /// </summary>
    private void Init()
    {
        dist = 0;
        depthTemp = 0;
        focusIndex = 0;
        hp = 0;
        seedIndex = 0;
        ufoType = DataMaster.BallType.End;
        // Stops the previous role's blink, damage, destroy and touch-block coroutines so none of
        // them changes sprites after the reset.
        this.StopAllCoroutines();
        objLineTarget = null;

        isMarked = false;
        isDead = false;
        isItemBomb = false;

        HideGlowEffect(true);
        // UnMarkBall also restores default sorting, since the glow is now hidden, and clears the
        // line.
        UnMarkBall();

        // Turns checkCol back on in case a stopped PlayBornTouchBlock left it off.
        EnableCheckCol();

        aniDestroyBall.gameObject.SetActive(false);
        aniDestroyCoinBall.gameObject.SetActive(false);
        aniDestroyJelly.gameObject.SetActive(false);

        spriteBall.gameObject.SetActive(true);
        // The front layer starts hidden. Cover, boss shield and the blink loop turn it on later.
        spriteBallFront.gameObject.SetActive(false);

        if (aniHitBall)
        {
            aniHitBall.gameObject.transform.localScale = Vector2.one;
        }
    }

    /// <summary>
    /// Turns checkCol off for 0.25 s. The enabled check keeps a second call during that window from
    /// starting another coroutine.
    /// </summary>
    public void BlockTouchBall()
    {
        if (checkCol.enabled)
        {
            StartCoroutine(PlayBornTouchBlock());
        }
    }

    private IEnumerator PlayBornTouchBlock()
    {
        DisableCheckCol();
        yield return new WaitForSeconds(0.25f);
        EnableCheckCol();
    }

    // 일반 볼 초기화
    public void InitBall(DataMaster.BallType type, int ballNum)
    {
        // Rotation stays free and the sorting depth follows ballNum. For example, ballNum 5 gives
        // depthTemp 25, so glow 25, body 26 and front 27.
        Init();
        SelectBallType(type);
        SizeDefalut();

        col.isTrigger = false;
        col.radius = 0.4f;
        checkCol.radius = 0.45f;
        rigid.freezeRotation = false;
        rigid.bodyType = RigidbodyType2D.Dynamic;
        
        this.ballNum = ballNum;
        SetSortingOrder(ballNum);

        // The blink loop is started last, so it is the only coroutine running.
        this.StopAllCoroutines();
        this.StartCoroutine(PlayBlinkEye());
    }

    /// <summary>
    /// An hp above 1 uses coverB; 1 or less uses coverA.
    /// </summary>
    public void AddCover(int hp = 1)
    {
        this.hp = hp;
        spriteBallFront.sprite = (hp > 1) ? ResourceManager.getInstance.ballCoverB : ResourceManager.getInstance.ballCoverA;

        // Stopping coroutines ends PlayBlinkEye, which would otherwise toggle spriteBallFront and
        // hide the cover.
        this.StopAllCoroutines();
        spriteBallFront.gameObject.SetActive(true);
    }

    // 폭탄 초기화
    public void InitBomb(DataMaster.BombType bombType)
    {
        // The sprite comes from BombType's integer value. Rotation is frozen and reset so the
        // sprite stays upright. Order 333 gives depthTemp 1009, above balls whose ballNum is below
        // 333.
        Init();
        this.ballType = DataMaster.BallType.Bomb;
        this.bombType = bombType;
        spriteBall.sprite = spriteBallFront.sprite = ResourceManager.getInstance.bombSprites[Convert.ToInt32(bombType)];
        spriteGlow.sprite = ResourceManager.getInstance.bombGlowSprite;

        isItemBomb = false;

        SizeDefalut();

        col.isTrigger = false;
        col.radius = 0.4f;
        checkCol.radius = 0.45f;
        rigid.freezeRotation = true;
        rigid.bodyType = RigidbodyType2D.Dynamic;
        gameObject.transform.localRotation = Quaternion.identity;

        SetSortingOrder(333);

        // Touch on the new bomb is blocked for 0.25 s.
        BlockTouchBall();
    }

    // 보스(디폴트) 초기화
    public void InitBoss(DataMaster.BombType shieldType = DataMaster.BombType.End)
    {
        // Order 300 gives depthTemp 910. A shield type other than End gives hp 1 and a shield
        // sprite: BombL uses the first, BombM the second, anything else the third. With no shield,
        // hp is 0 and the blink loop runs; a shielded boss gets no blink, which would otherwise
        // hide the shield layer.
        Init();
        this.ballType = DataMaster.BallType.Boss;
        this.bombType = shieldType;
        spriteBall.sprite = ResourceManager.getInstance.bossSprite;
        spriteGlow.sprite = ResourceManager.getInstance.bossGlowSprite;

        SizeBoss();

        col.isTrigger = false;
        col.radius = 0.6f;
        checkCol.radius = 0.6f;
        rigid.freezeRotation = true;
        rigid.bodyType = RigidbodyType2D.Dynamic;
        gameObject.transform.localRotation = Quaternion.identity;

        SetSortingOrder(300);

        if (shieldType != DataMaster.BombType.End)
        {
            hp = 1;

            switch (shieldType)
            {
                case DataMaster.BombType.BombL:
                    spriteBallFront.sprite = ResourceManager.getInstance.bossShieldSprites[0];
                    break;
                case DataMaster.BombType.BombM:
                    spriteBallFront.sprite = ResourceManager.getInstance.bossShieldSprites[1];
                    break;
                default:
                    spriteBallFront.sprite = ResourceManager.getInstance.bossShieldSprites[2];
                    break;
            }

            spriteBallFront.gameObject.SetActive(true);
        }
        else
        {
            hp = 0;
            spriteBallFront.sprite = ResourceManager.getInstance.bossFrontSprite;
            this.StopAllCoroutines();
            this.StartCoroutine(PlayBlinkEye());
        }
    }

    // 빅보스 초기화
    public void InitBigBoss()
    {
        // The body collider becomes a zero-radius kinematic trigger, so physics neither pushes it
        // nor lets it push balls. Order -1 gives depthTemp 7, below any ball with ballNum 0 or
        // more (depth 10 and up).
        Init();
        this.ballType = DataMaster.BallType.BigBoss;
        spriteBall.sprite = ResourceManager.getInstance.bigBossSprites[0];
        spriteBallFront.sprite = ResourceManager.getInstance.bigBossSprites[1];
        spriteGlow.sprite = ResourceManager.getInstance.bossGlowSprite;

        SizeBigBoss();

        col.isTrigger = true;
        col.radius = 0f;
        checkCol.radius = 0f;
        rigid.freezeRotation = true;
        rigid.bodyType = RigidbodyType2D.Kinematic;
        gameObject.transform.localRotation = Quaternion.identity;

        SetSortingOrder(-1);

        this.StopAllCoroutines();
        this.StartCoroutine(PlayBlinkEye());
    }

    // 락 볼 초기화
    public void InitRock(int hp = 0)
    {
        Init();

        // hp is capped at 2 and picks rockSprites[hp]. A negative hp matches no case, and the
        // sprite is left as it was.
        if (hp > 2) hp = 2;
        this.hp = hp;

        this.ballType = DataMaster.BallType.Rock;

        switch (hp)
        {
            case 2:
                spriteBall.sprite = ResourceManager.getInstance.rockSprites[2];
                break;
            case 1:
                spriteBall.sprite = ResourceManager.getInstance.rockSprites[1];
                break;
            case 0:
                spriteBall.sprite = ResourceManager.getInstance.rockSprites[0];
                break;
        }

        spriteGlow.sprite = ResourceManager.getInstance.bombGlowSprite;

        SizeDefalut();

        col.isTrigger = false;
        col.radius = 0.4f;
        checkCol.radius = 0.45f;
        rigid.freezeRotation = false;
        rigid.bodyType = RigidbodyType2D.Dynamic;

        SetSortingOrder(300);
    }

    public void InitDrop(int hp = 0, int index = 0)
    {
        Init();

        // The index argument is replaced by a random seed from 0 to 2, since Range's integer upper
        // bound is exclusive.
        index = UnityEngine.Random.Range(0, 3);
        if (index > 2) index = 2;
        this.seedIndex = index;

        if (hp > 3) hp = 3;
        this.hp = hp;

        this.ballType = DataMaster.BallType.Drop;

        // For hp n from 1 to 3 the sprite is flowerBallSprites[seedIndex * 3 + n - 1]; for
        // example, seed 2 with hp 3 reads index 8. hp 0 shows the seed sprite.
        switch (hp)
        {
            case 3:
                spriteBall.sprite = ResourceManager.getInstance.flowerBallSprites[seedIndex * 3 + 2];
                break;
            case 2:
                spriteBall.sprite = ResourceManager.getInstance.flowerBallSprites[seedIndex * 3 + 1];
                break;
            case 1:
                spriteBall.sprite = ResourceManager.getInstance.flowerBallSprites[seedIndex * 3];
                break;
            case 0:
                spriteBall.sprite = ResourceManager.getInstance.seedBallSprite;
                break;
        }

        spriteGlow.sprite = ResourceManager.getInstance.bombGlowSprite;

        SizeDefalut();

        col.isTrigger = false;
        col.radius = 0.4f;
        checkCol.radius = 0.45f;
        rigid.freezeRotation = false;
        rigid.bodyType = RigidbodyType2D.Dynamic;

        SetSortingOrder(300);
    }

    public void InitLink()
    {
        Init();
        this.ballType = DataMaster.BallType.Link;
        spriteBall.sprite = ResourceManager.getInstance.ballLinkSprite;
        spriteGlow.sprite = ResourceManager.getInstance.bombGlowSprite;

        SizeDefalut();

        col.isTrigger = false;
        col.radius = 0.4f;
        checkCol.radius = 0.45f;
        rigid.freezeRotation = false;
        rigid.bodyType = RigidbodyType2D.Dynamic;

        SetSortingOrder(300);
    }

    public void InitUFO(int typeIndex = 0, int hp = 0, int ufoIndex = 0)
    {
        Init();

        this.hp = hp;
        // For a UFO, ballNum holds the UFO index rather than a sorting input.
        this.ballNum = ufoIndex;

        // typeIndex is clamped into the UFO sprite array's range before it is used as an index and
        // cast to BallType.
        if (typeIndex >= ResourceManager.getInstance.ballUFOSprites.Length)
        {
            typeIndex = ResourceManager.getInstance.ballUFOSprites.Length - 1;
        }

        if (typeIndex < 0)
        {
            typeIndex = 0;
        }

        ufoType = (DataMaster.BallType)typeIndex;

        this.ballType = DataMaster.BallType.UFO;
        spriteBall.sprite = ResourceManager.getInstance.ballUFOSprites[typeIndex];
        spriteBallFront.sprite = ResourceManager.getInstance.ballUFOFrontSprites[typeIndex];
        spriteGlow.sprite = ResourceManager.getInstance.ballUFOGlowSprite;
       
        SizeDefalut();

        col.isTrigger = false;
        col.radius = 0.4f;
        checkCol.radius = 0.45f;
        rigid.freezeRotation = true;
        rigid.bodyType = RigidbodyType2D.Dynamic;
        gameObject.transform.localRotation = Quaternion.identity;

        // Each UFO type sits 5 orders higher: typeIndex 0 gives 305 (depthTemp 925), and typeIndex
        // 1 gives 310 (depthTemp 940).
        SetSortingOrder(300 + 5 * (typeIndex + 1));

        this.StopAllCoroutines();
        this.StartCoroutine(PlayBlinkEye());
    }

    public void InitBombItem()
    {
        // The ball is built as a BombL bomb, then both sprites are replaced. isItemBomb is set
        // afterwards because InitBomb's Init clears it.
        InitBomb(DataMaster.BombType.BombL);
        spriteBall.sprite = 
        spriteBallFront.sprite = ResourceManager.getInstance.itemBombSprite;

        isItemBomb = true;
    }

    private void Start()
    {
        this.transform = this.GetComponent<Transform>();
    }

    private void FixedUpdate()
    {
        // Runs only while a line target is set. The line's parent is turned so its forward axis
        // faces the target, the sprite is stretched along x to the distance, and it is pushed half
        // that distance along local z. For example, a target 2 units away gives scale x 2 and a z
        // offset of 1.
        if (objLineTarget)
        {
            this.spriteLine.transform.parent.LookAt( objLineTarget.transform );

            dist = Vector3.Distance(gameObject.transform.position, objLineTarget.transform.position);
            this.spriteLine.transform.localScale = new Vector3(dist * 1.0f, 1, 1);
            this.spriteLine.transform.localPosition = new Vector3(0, 0, dist * 0.5f); 
        }
    }

    public void Damage(int damage = 1)
    {
        // hp is lowered before the switch, so each case reacts to the remaining hp.
        hp -= damage;

        switch (this.ballType) 
        {
            case DataMaster.BallType.Yellow:
            case DataMaster.BallType.Green:
            case DataMaster.BallType.Red:
            case DataMaster.BallType.Puple:
            case DataMaster.BallType.Blue:
                // A coloured ball with hp left keeps coverA. At 0 or below, the base sprites
                // return and blinking resumes. The jelly effect plays either way.
                if (hp > 0)
                {
                    spriteBallFront.sprite = ResourceManager.getInstance.ballCoverA;
                }
                else
                {
                    SelectBallType(ballType);
                    this.StopAllCoroutines();
                    this.StartCoroutine(PlayBlinkEye());
                }
                ShowJellyEffect();
                break;
            case DataMaster.BallType.Boss:
                // A boss hit only hides the front (shield) layer; hp is not checked here.
                spriteBallFront.gameObject.SetActive(false);
                break;
            case DataMaster.BallType.Rock:
                // Rock and Drop are redrawn from the remaining hp with the same mapping as their
                // Init methods. An hp below 0 leaves the sprite unchanged.
                switch (hp)
                {
                    case 2:
                        spriteBall.sprite = ResourceManager.getInstance.rockSprites[2];
                        break;
                    case 1:
                        spriteBall.sprite = ResourceManager.getInstance.rockSprites[1];
                        break;
                    case 0:
                        spriteBall.sprite = ResourceManager.getInstance.rockSprites[0];
                        break;
                }
                break;
            case DataMaster.BallType.Drop:
                switch (hp)
                {
                    case 3:
                        spriteBall.sprite = ResourceManager.getInstance.flowerBallSprites[seedIndex * 3 + 2];
                        break;
                    case 2:
                        spriteBall.sprite = ResourceManager.getInstance.flowerBallSprites[seedIndex * 3 + 1];
                        break;
                    case 1:
                        spriteBall.sprite = ResourceManager.getInstance.flowerBallSprites[seedIndex * 3];
                        break;
                    case 0:
                        spriteBall.sprite = ResourceManager.getInstance.seedBallSprite;
                        break;
                }
                break;
            case DataMaster.BallType.UFO:
                // A UFO hit plays the hit animation plus a 0.1 s glow flash.
                PlayHitAnimation();
                StartCoroutine(PlayUFOEffect());
                break;
        }
    }

    private IEnumerator PlayUFOEffect()
    {
        ShowGlowEffect();
        yield return new WaitForSeconds(0.1f);
        HideGlowEffect();
    }

    public void ShowJellyEffect()
    {
        StartCoroutine(PlayJellyEffect());
    }

    IEnumerator PlayJellyEffect()
    {
        aniDestroyJelly.gameObject.SetActive(true);
        // Layer -1 and normalized time 0 restart the state from its first frame, even if it is
        // already playing.
        aniDestroyJelly.Play("Jelly Effect",-1,0);

        yield return new WaitForSeconds(0.25f);
        aniDestroyJelly.gameObject.SetActive(false);
    }

    private void SetSortingOrder(int ballIndex)
    {
        depthTemp = (ballIndex * 3) + 10;
        SetSortingOrderDefault();
    }

    /// <summary>
    /// In the default band, glow sits under the body, which sits under the front. The line is 203
    /// above the depth and the mark back 102 above, while spriteMark uses a fixed 600 whatever the
    /// depth.
    /// </summary>
    private void SetSortingOrderDefault()
    {
        spriteBall.sortingOrder = depthTemp + 1;
        spriteBallFront.sortingOrder = depthTemp + 2;
        spriteGlow.sortingOrder = depthTemp;
        spriteLine.sortingOrder = depthTemp + 200 + 3;
        spriteMark.sortingOrder = 200 + 100 + 300;
        spriteMarkBack.sortingOrder = depthTemp + 100 + 2;
    }

    private void SetSortingOrderFront()
    {
        // Front band: the same layout shifted up by 320, with the mark at 700, so a glowing ball
        // draws over neighbours without glow.
        spriteBall.sortingOrder = 320 + depthTemp + 1;
        spriteBallFront.sortingOrder = 320 + depthTemp + 2;
        spriteGlow.sortingOrder = 320 + depthTemp;
        spriteLine.sortingOrder = 320 + depthTemp + 200 + 3;
        spriteMark.sortingOrder = 200 + 100 + 400;
        spriteMarkBack.sortingOrder = 320 + depthTemp + 100 + 2;
    }

    private void SetSortingOrderFocus(int index)
    {
        // Focus band for marked balls: 640 plus focusIndex. For example, mark index 2 gives
        // focusIndex 16 and a body order of 657; the mark is fixed at 1000.
        spriteBall.sortingOrder = 640 + index + 1;
        spriteBallFront.sortingOrder = 640 + index + 2;
        spriteGlow.sortingOrder = 640 + index;
        spriteLine.sortingOrder = 640 + index + 200 + 3;
        spriteMark.sortingOrder = 200 + 100 + 700;
        spriteMarkBack.sortingOrder = 640 + index + 100 + 2;
    }

    public void Dead()
    {
        // Only sets the flag. Bomb's trigger entry skips dead balls, and CancelDead clears the
        // flag.
        isDead = true;
    }

    public void CancelDead()
    {
        isDead = false;
    }

    public void DestroyBall()
    {
        // Skipped on inactive objects, which cannot start coroutines. Stopping the others keeps
        // blink or damage effects from changing sprites during the animation.
        if (gameObject.activeSelf)
        {
            StopAllCoroutines();
            StartCoroutine(PlayDestroyBall());
        }
    }

    IEnumerator PlayDestroyBall()
    {        
        spriteBall.gameObject.SetActive(false);

        aniDestroyBall.gameObject.SetActive(true);
        aniDestroyBall.Play("Destroy Event", -1, 0);

        yield return new WaitForSeconds(0.33f);

        // The ball is handed back without being reset, so the next Init method call restores its
        // sprites and state.
        GameMaster.getInstance.ReturnBall(this);
    }

    public void DestroyCoinBall()
    {
        // Same flow as DestroyBall, using the coin destroy animation.
        if (gameObject.activeSelf)
        {
            StopAllCoroutines();
            StartCoroutine(PlayDestroyCoinBall());
        }
    }

    IEnumerator PlayDestroyCoinBall()
    {
        spriteBall.gameObject.SetActive(false);

        aniDestroyCoinBall.gameObject.SetActive(true);
        aniDestroyCoinBall.Play("DestroyCoinBall Event", -1, 0);

        yield return new WaitForSeconds(0.33f);

        GameMaster.getInstance.ReturnBall(this);
    }

    public void MarkBall(int index)
    {
        // Same formula as SetSortingOrder, applied to the mark index.
        focusIndex = (index * 3) + 10;
        SetSortingOrderFocus(focusIndex);
        isMarked = true;

        spriteMark.gameObject.SetActive(true);
    }

    public void UnMarkBall()
    {
        // A glowing ball returns to the front band rather than the default one, so unmarking it
        // does not drop it under its neighbours.
        if (spriteGlow.gameObject.activeSelf)
        { 
            SetSortingOrderFront();
        }
        else
        {
            SetSortingOrderDefault();
        }

        isMarked = false;
        spriteMark.gameObject.SetActive(false);
        spriteLine.gameObject.SetActive(false);
        // Clearing the target stops FixedUpdate's line updates.
        objLineTarget = null;
    }

    // 볼과 연계된 연결선 그리기
    public void DrawLine(GameObject objTarget)
    {
        // Only stores the target and shows the line; FixedUpdate aims and sizes it.
        objLineTarget = objTarget;
        spriteLine.gameObject.SetActive(true);
    }

    // 볼 엠블렘(주변에 그림자) 켜기
    public void ShowGlowEffect()
    {
        // Bombs never get this glow. A marked ball keeps its focus sorting, and only the glow is
        // shown.
        if (ballType != DataMaster.BallType.Bomb)
        {
            if (!isMarked)
            { 
                SetSortingOrderFront();
            }

            spriteGlow.gameObject.SetActive(true);
        }
    }

    // 폭탄 반경 이펙트 켜기
    public void ShowBombArea()
    {
        // Same rules as ShowGlowEffect. Bomb.ShowBombArea calls it on each ball in range.
        if (ballType != DataMaster.BallType.Bomb)
        {
            if (!isMarked)
            {
                SetSortingOrderFront();
            }

            spriteGlow.gameObject.SetActive(true);
        }
    }

    // 폭탄 반경 이펙트 끄기
    public void HideBombArea()
    {
        if (ballType != DataMaster.BallType.Bomb)
        {
            // Marked balls keep their focus sorting; unmarked ones return to the default band.
            if (!isMarked)
            {
                SetSortingOrderDefault();
            }

            spriteGlow.gameObject.SetActive(false);
        }
    }

    // 볼 엠블렘(주변에 그림자) 끄기
    public void HideGlowEffect(bool isForce = false)
    {
        // isForce bypasses the Bomb exclusion. Bomb's OnTriggerExit2D calls this without it.
        if (isForce || ballType != DataMaster.BallType.Bomb)
        { 
            if (!isMarked)
            {
                SetSortingOrderDefault();
            }

            spriteGlow.gameObject.SetActive(false);
        }
    }

    // 볼 애니메트이션 플레이 시점
    public void PlayHitAnimation()
    {
        aniHitBall.Play("AniBallAni", -1, 0);
    }

    // 볼 애니메이션이 끝난 시점에 비율 셋팅
    public void SizeUp()
    {
        PlayHitAnimation();
        // Scale 0.825, 10% over the default 0.75.
        spriteBall.transform.localScale = Vector2.one * 0.75f * 1.10f;
    }

    // 볼 크기 복구
    public void SizeDefalut()
    {
        spriteBall.transform.localScale = Vector2.one * 0.75f;
    }

    public void SizeBoss()
    {
        spriteBall.transform.localScale = Vector2.one * 0.6f;
    }

    public void SizeBigBoss()
    {
        spriteBall.transform.localScale = Vector2.one * 1f;
    }

    public void EnableCheckCol()
    {
        checkCol.enabled = true;
    }

    public void DisableCheckCol()
    {
        checkCol.enabled = false;
    }

    public void ShowBombFireMark()
    {
        // Unlike ShowGlowEffect, this shows the glow for any type, bombs included, and leaves
        // sorting untouched.
        spriteGlow.gameObject.SetActive(true);
    }

    public void HideBombFireMark()
    {
        spriteGlow.gameObject.SetActive(false);
    }

    private IEnumerator PlayBlinkEye()
    {
        // The WaitForSeconds is allocated once and reused by every loop pass.
        WaitForSeconds delay = new WaitForSeconds(2);

        while (gameObject.activeSelf)
        {
            // Every 2 s the front sprite is shown with a 1 in 5 chance, since Range(1, 6) yields 1
            // to 5, and hidden otherwise. The loop ends once the object is inactive.
            spriteBallFront.gameObject.SetActive((UnityEngine.Random.Range(1, 6) == 1));
            yield return delay;
        }
    }

    public void ShowBossDamageEffect()
    {
        // Damage effects are skipped on inactive objects.
        if (!gameObject.activeSelf) return;
        StartCoroutine(PlayBossDamageEffect());
    }

    private IEnumerator PlayBossDamageEffect()
    {
        PlayHitAnimation();
        // Both layers show bossHitSprite for 0.5 s, then the normal boss body and front sprites
        // return.
        spriteBall.sprite = ResourceManager.getInstance.bossHitSprite;
        spriteBallFront.sprite = ResourceManager.getInstance.bossHitSprite;
        yield return new WaitForSeconds(0.5f);
        spriteBall.sprite = ResourceManager.getInstance.bossSprite;
        spriteBallFront.sprite = ResourceManager.getInstance.bossFrontSprite;
    }

    public void ShowBigBossDamageEffect()
    {
        if (!gameObject.activeSelf) return;
        StartCoroutine(PlayBigBossDamageEffect());
    }

    private IEnumerator PlayBigBossDamageEffect()
    {
        // Both layers show bigBossSprites[2] for 0.5 s, then the body and front sprites set by
        // InitBigBoss return.
        spriteBall.sprite = ResourceManager.getInstance.bigBossSprites[2];
        spriteBallFront.sprite = ResourceManager.getInstance.bigBossSprites[2];
        yield return new WaitForSeconds(0.5f);
        spriteBall.sprite = ResourceManager.getInstance.bigBossSprites[0];
        spriteBallFront.sprite = ResourceManager.getInstance.bigBossSprites[1];
    }

    public void ChangeBallType(DataMaster.BallType type)
    {
        // Computed before re-initialising because Init resets hp to 0. A ball whose type value is
        // below End and still has hp keeps one cover layer after changing colour, using AddCover's
        // default hp of 1.
        bool isDamaged = ((int)ballType < (int)DataMaster.BallType.End && hp > 0);

        switch (type)
        {
            case DataMaster.BallType.Yellow:
            case DataMaster.BallType.Green:
            case DataMaster.BallType.Red:
            case DataMaster.BallType.Puple:
            case DataMaster.BallType.Blue:
                // ballNum is passed back in so the sorting depth is kept.
                InitBall(type, ballNum);
                if (isDamaged) AddCover();
                break;
            // End changes nothing.
            case DataMaster.BallType.End:
                break;
            // The other types are rebuilt with default arguments: BombL, an unshielded boss, hp 0
            // for rock and drop, and UFO type 0.
            case DataMaster.BallType.Bomb:
                InitBomb(DataMaster.BombType.BombL);
                break;
            case DataMaster.BallType.Boss:
                InitBoss();
                break;
            case DataMaster.BallType.Rock:
                InitRock();
                break;
            case DataMaster.BallType.Drop:
                InitDrop();
                break;
            case DataMaster.BallType.Link:
                InitLink();
                break;
            case DataMaster.BallType.UFO:
                InitUFO();
                break;
        }
    }

    public void ChangeBallType(DataMaster.ItemType type)
    {
        // Only the Bomb item changes the ball; other item types are ignored.
        if (type == DataMaster.ItemType.Bomb)
        { 
            InitBombItem();
        }
    }

    public bool IsItemBomb()
    {
        return isItemBomb;
    }
}

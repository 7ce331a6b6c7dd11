/*
 * Builds small scenes in code with the Level and Engine helpers, steps them frame by frame with
 * Run and checks gameplay through physics values, component fields and objects found by name. It
 * covers running, jumping, falling, damage and death, camera problem triggers, shooting,
 * reloading, turrets, enemies and their ragdolls, enemy weapons, doors and moving platforms.
 * Ground, Player, CameraProblem, Shots, EnemyWeapon and Door build the pieces that recur. Many
 * expected numbers come from counting 0.02 s frames, so changing a duration or a speed shifts
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.SceneManagement;
using Xunit;

public class GameplayTests : Frames
{
    /// <summary>
    /// Centred at y -0.5 with a height of 1, its top lies at y 0, so Player(0.5f) starts standing
    /// on it.
    /// </summary>
    static GameObject Ground() => Level.Box("Ground", new Vector3(0, -0.5f, 0), new Vector2(40, 1));
    /// <summary>
    /// Counter-clockwise angle from +x in degrees, in (-180, 180]: (0, 1) gives 90 and (-1, 0)
    /// gives 180.
    /// </summary>
    static float Angle(Vector3 v) => Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
    /// <summary>
    /// With the default y of 10 and no Ground, the player starts in free fall.
    /// </summary>
    static PlayerMovement Player(float y = 10) => Level.Player(new Vector3(0, y, 0));

    [Fact]
    public void RunAndJump()
    {
        Ground();
        PlayerMovement player = Player(0.5f);
        Rigidbody2D body = player.GetComponent<Rigidbody2D>();
        Animator animator = player.GetComponent<Animator>();
        Input.SetAxis("Horizontal", 1);
        Run(0.1f);
        // After 5 frames of full right input the test expects horizontal speed exactly 5. It also
        // expects no vertical speed while grounded and an animator Horizontal value of 1.
        Assert.Equal((5f, 0f, 1f), (body.velocity.x, body.velocity.y, animator.GetFloat("Horizontal")));
        Transform facing = player.transform.GetChild(0);
        // Child 0 is the aiming pivot. With the mouse right of centre, the test expects it
        // unflipped: scale y and the constraint's up vector are both 1.
        Assert.Equal((75, 1f, 1f), (Mathf.RoundToInt(Angle(facing.right)), facing.localScale.y, facing.GetComponent<AimConstraint>().upVector.y));
        Input.mousePosition = new Vector3(460, 540, 0);
        Press("Jump");
        Run(0.1f);
        Assert.True(body.velocity.y > 0 && animator.GetFloat("Vertical") > 0 && player.transform.position.y > 0.6f);
        Assert.Equal((-1f, -1f), (facing.localScale.y, facing.GetComponent<AimConstraint>().upVector.y));
    }

    [Fact]
    public void JumpOnlyWithinCoyoteTimeAndWhileJumpsAreLeft()
    {
        PlayerMovement player = Player();
        Rigidbody2D body = player.GetComponent<Rigidbody2D>();
        // Two jumps are allowed. The first one below happens in the air, 3 frames into the fall.
        player.jumpAmount = 2;
        Run(0.06f);
        Press("Jump");
        Run(0.04f);
        // A jump replaces the falling speed with an upward speed above 7.
        Assert.True(body.velocity.y > 7);
        Run(0.2f);
        // False, true, false: refused once the fall has lasted past coyote time, accepted when
        // coyote time is 10, then refused again with no jumps left.
        foreach (bool allowed in new[] { false, true, false })
        {
            // When a pass is not allowed, the ternary keeps the current value. The third pass
            // therefore still has coyote time 10, so its refusal can only come from the jump
            // count.
            player.coyoteJumpTime = allowed ? 10 : player.coyoteJumpTime;
            float before = body.velocity.y;
            Press("Jump");
            Run(0.04f);
            // A granted jump raises vertical speed above its value before the press. A refused
            // press leaves gravity to lower it.
            Assert.Equal(allowed, body.velocity.y > before);
        }
    }

    [Fact]
    public void FallingIsFasterByDownGravityModifier()
    {
        Rigidbody2D body = Player().GetComponent<Rigidbody2D>();
        Run(1);
        // 1 s is 50 frames. The test expects plain gravity in the first frame and gravity raised
        // by 0.6 in the other 49. That gives -9.81 × (1 + 0.6 × 0.98) ≈ -15.58.
        Assert.Equal(-9.81f * (1 + 0.6f * 49 / 50), body.velocity.y, 0.01f);
    }

    [Fact]
    public void DeathByDamageOrALayer3TriggerFadesAndReloadsTheLevel()
    {
        // Build index 4 is loaded so the reload after death can be told apart from scene 0.
        SceneManager.LoadScene(4);
        PlayerMovement player = Player();
        // One frame runs before Damage so the player has started.
        Run(0.02f);
        player.Damage(25);
        Run(0.02f);
        // 25 damage gives a damage volume weight of 0.25.
        Assert.Equal(0.25f, player.damageVolume.weight, 0.001f);
        // The extra 75 brings the total to 100, which the rest of the test treats as death.
        player.Damage(75);
        Run(0.1f);
        Assert.False(player.GetComponent<Rigidbody2D>().simulated);
        Assert.True(player.transform.Find("Canvas").Find("Level Fader").GetComponent<Animation>().IsPlaying("Level Fade Out"));
        // Right after death the player still exists while the fade plays.
        Assert.True(player);
        Run(0.5f);
        // 0.6 s after death the scene reloads at the same index, which destroys the player.
        Assert.Equal((false, 4), ((bool)player, SceneManager.GetActiveScene().buildIndex));

        player = Player();
        // A layer 3 trigger placed over the spawn point at y 10 kills on contact.
        Level.Box("Spikes", new Vector3(0, 10, 0), new Vector2(2, 1), 3, true);
        Run(0.1f);
        Assert.False(player.GetComponent<Rigidbody2D>().simulated);
        Run(0.5f);
        Assert.False(player);
    }

    static GameObject CameraProblem(PlayerMovement player, int forced)
    {
        // The layer 7 trigger covers the player. An optional customInt on CustomData picks which
        // problem it causes, and the trigger must switch itself off within 2 frames.
        GameObject trigger = Level.Box("Camera Problem", player.transform.position, new Vector2(1, 1), 7, true);
        if (forced >= 0)
            trigger.AddComponent<CustomData>().customInt = forced;
        Run(0.04f);
        Assert.False(trigger.activeSelf);
        return trigger;
    }

    [Fact]
    public void AimFollowsTheMouseAndEachCameraProblemUndoesTheLast()
    {
        PlayerMovement player = Player();
        PlayerCamera aim = player.GetComponent<PlayerCamera>();
        // The mouse moves 250 pixels up from the default position.
        Input.mousePosition = new Vector3(1460, 790, 0);
        Run(0.02f);
        Assert.Equal(new Vector3(10, 5, 0), aim.followTarget.localPosition);
        Camera camera = Camera.main;
        // The four problem effects in order: camera upside down, viewport narrowed, clear flags
        // set to Nothing, an overlay shown.
        bool[] Effects() => new[] { aim.cam.transform.up.y < -0.99f, camera.rect.width < 1, camera.clearFlags == CameraClearFlags.Nothing, aim.cameraProblemOverlays[0].activeSelf || aim.cameraProblemOverlays[1].activeSelf };
        for (int forced = 0; forced < 4; forced++)
        {
            // Forcing 0 to 3 in turn must switch on only that problem's effect and undo the
            // previous one.
            CameraProblem(player, forced);
            Assert.Equal(new[] { forced == 0, forced == 1, forced == 2, forced == 3 }, Effects());
        }
        Assert.Single(aim.cameraProblemOverlays, o => o.activeSelf);
        // A trigger with no CustomData still leaves exactly one effect on.
        CameraProblem(player, -1);
        Assert.Single(Effects(), e => e);
    }

    /// <summary>
    /// Steps one frame at a time and records the pitch each time the Shoot Sound object is a
    /// different one from the last frame. A sound that lasts several frames therefore counts once.
    /// realMilliseconds is passed on to Run, which sleeps that long after each frame.
    /// </summary>
    static List<float> Shots(float seconds, int realMilliseconds = 0)
    {
        var pitches = new List<float>();
        GameObject last = null;
        for (float t = 0; t < seconds - 1e-4f; t += 0.02f)
        {
            Run(0.02f, realMilliseconds);
            GameObject sound = GameObject.Find("Shoot Sound");
            if (sound && sound != last)
                pitches.Add(sound.GetComponent<AudioSource>().pitch);
            last = sound;
        }
        return pitches;
    }

    [Fact]
    public void ShotsDamageATurretWithFlashIndicatorSoundShakeAndRecoil()
    {
        Ground();
        PlayerMovement player = Player(0.5f);
        turret target = Level.Turret(new Vector3(5, 0.5f, 0));
        target.delay = 100;
        Run(0.04f);
        Input.SetButton("Fire1", true);
        Run(0.02f);
        Transform weapon = player.GetComponentInChildren<PlayerWeapon>().weapon;
        CinemachineBasicMultiChannelPerlin noise = player.GetComponentInChildren<CinemachineBasicMultiChannelPerlin>();
        // After the first frame of firing, the turret's health is 75 and the camera noise
        // amplitude is 4.
        Assert.Equal((75f, 4f), (target.health, noise.m_AmplitudeGain));
        Assert.True(GameObject.Find("Muzzle Flash(Clone)") && GameObject.Find("Hit(Clone)") && GameObject.Find("Shoot Sound").GetComponent<AudioSource>().isPlaying);
        // Recoil tilts the weapon: the z component of its local rotation goes above 0.1.
        Assert.True(weapon.localRotation.z > 0.1f);
        Run(0.3f);
        Input.SetButton("Fire1", false);
        // After release, 10 frames with 25 ms real sleeps must clear the flash, hit and sound. The
        // turret must be destroyed, the shake back to 0 and the weapon settled below 0.05.
        Run(0.2f, 25);
        Assert.Equal((false, 0f), (target, noise.m_AmplitudeGain));
        Assert.True(GameObject.Find("Muzzle Flash(Clone)") == null && GameObject.Find("Hit(Clone)") == null && GameObject.Find("Shoot Sound") == null);
        Assert.True(weapon.localRotation.z < 0.05f);
    }

    [Fact]
    public void ShotsPassTheLayer8AndPushABodyIntoASwitchThenTheSwitch()
    {
        Ground();
        Player(0.5f);
        // The ally on layer 8 stands between the player and the crate, and shots must pass through
        // it.
        Rigidbody2D ally = Level.Box("Ally", new Vector3(2, 0.5f, 0), new Vector2(1, 1), 8).AddComponent<Rigidbody2D>();
        Rigidbody2D crate = Level.Box("Crate", new Vector3(4, 0.5f, 0), new Vector2(1, 1)).AddComponent<Rigidbody2D>();
        GameObject button = Level.Box("Switch", new Vector3(8, 0.5f, 0), new Vector2(1, 1));
        button.AddComponent<SpriteRenderer>();
        switchButton push = button.AddComponent<switchButton>();
        push.spriteOnPush = new Sprite();
        int pushes = 0;
        push.eventOnPush.AddListener(() => pushes++);
        Run(0.04f);
        Press("Fire1");
        Run(0.04f);
        Input.SetButton("Fire1", false);
        Assert.Equal((0f, 0), (ally.velocity.x, pushes));
        // The crate takes the hit and moves right faster than 10, but the switch at x 8 has not
        // been pushed yet.
        Assert.True(crate.velocity.x > 10);
        Run(0.3f);
        // Within 0.3 s the crate reaches the switch. That counts one push and swaps in
        // spriteOnPush.
        Assert.Equal((1, push.spriteOnPush), (pushes, button.GetComponent<SpriteRenderer>().sprite));
        // A second shot now hits the switch directly and counts a second push.
        Press("Fire1");
        Run(0.02f);
        Assert.Equal(2, pushes);
    }

    [Fact]
    public void ReloadEmptiesTheClipAndRefillsItAndTheLastQuarterSoundsHigher()
    {
        PlayerMovement player = Player();
        Input.SetButton("Fire1", true);
        // 0.3 s of held fire, 15 frames, gives 3 shots.
        Assert.Equal(3, Shots(0.3f).Count);
        Input.SetButton("Reload", true);
        // While Reload is held, no shots fire and the Reload animation plays.
        Assert.Empty(Shots(0.2f));
        Assert.True(player.GetComponentInChildren<PlayerWeapon>().GetComponent<Animation>().IsPlaying("Reload"));
        Input.SetButton("Reload", false);
        // Over 2 s with 20 ms real sleeps, the test expects 8 shots. The first 5 play at pitch 1
        // and the last 3 at pitch 3.
        Assert.Equal(new[] { 1f, 1, 1, 1, 1, 3, 3, 3 }, Shots(2, 20));
    }

    [Fact]
    public void TurretTurnsChargesFiresAndHitsThePlayerAndDies()
    {
        Ground();
        PlayerMovement player = Player(0.5f);
        turret gun = Level.Turret(new Vector3(3, 0.5f, 0));
        Run(0.6f);
        // Within 0.6 s the turret has turned to face the player on its left, so right.x is -1.
        Assert.Equal(-1, gun.transform.right.x, 0.001f);
        // It is charging, with its sound playing, and has not fired yet.
        Assert.True(gun.GetComponent<AudioSource>().isPlaying);
        Assert.Null(GameObject.Find("Bullet(Clone)"));
        Run(0.44f);
        GameObject bullet = GameObject.Find("Bullet(Clone)");
        // At 1.04 s the bullet is between x 1.9 and 2.2, on its way to the player at 0.
        Assert.InRange(bullet.transform.position.x, 1.9f, 2.2f);
        Run(0.4f);
        // The hit gives a damage volume weight of 0.1 and knocks the player left past -0.2. It
        // also turns off emission on the bullet's child particle system.
        Assert.Equal(0.1f, player.damageVolume.weight, 0.001f);
        Assert.True(player.transform.position.x < -0.2f);
        Assert.False(bullet.transform.GetChild(0).GetComponent<ParticleSystem>().emission.enabled);
        gun.health = 0;
        Run(0.02f);
        Assert.False(gun);
        // 5 s later the bullet has gone too.
        Run(5);
        Assert.False(bullet);
        Assert.False(gun);
    }

    [Fact]
    public void FrozenTurretKeepsItsAimAndItsBulletsPassLayer9()
    {
        Player(0.5f);
        turret gun = Level.Turret(new Vector3(-3, 1.5f, 0));
        // With rotation frozen, the turret keeps its starting aim along +x even though the player
        // falls away.
        gun.freezeRotation = true;
        Level.Box("Glass", new Vector3(-1, 1.5f, 0), new Vector2(0.5f, 1), 9);
        Level.Box("Wall", new Vector3(2, 1.5f, 0), new Vector2(1, 1));
        Run(2);
        Assert.Equal(1, gun.transform.right.x);
        Assert.InRange(GameObject.Find("Bullet(Clone)").transform.position.x, 1.3f, 1.41f);
    }

    [Fact]
    public void EnemyAimsAtThePlayerAndIsReplacedByItsRagdollThatGoesAfterFiveSecondsUnlessInfinite()
    {
        PlayerMovement player = Player();
        // Runs twice in the same scene, first with InfiniteRagdolls 0 and then with 1.
        foreach (int infinite in new[] { 0, 1 })
        {
            PlayerPrefs.SetInt("InfiniteRagdolls", infinite);
            GameObject o = Level.Add("Enemy", null, new Vector3(5, 2, 0));
            // The enemy is mirrored and rotated 30 degrees so the ragdoll can be checked to copy
            // both.
            o.transform.localScale = new Vector3(-1, 1, 1);
            o.transform.rotation = Quaternion.Euler(0, 0, 30);
            enemy foe = o.AddComponent<enemy>();
            foe.constraint = o.AddComponent<AimConstraint>();
            foe.ragdoll = Engine.Prefab("Ragdoll").AddComponent<Rigidbody2D>();
            foe.ragdoll.gameObject.AddComponent<PlayerRagdoll>();
            Run(0.02f);
            // After one frame, the aim constraint's first source is the player.
            Assert.Equal(player.transform, foe.constraint.GetSource(0).sourceTransform);
            foe.Damage(100);
            Run(0.02f);
            Transform ragdoll = GameObject.Find("Ragdoll(Clone)").transform;
            // After death the enemy is gone and the ragdoll sits at its position with the same
            // mirroring and angle.
            Assert.Equal((false, new Vector3(5, 2, 0), -1f, 30f), ((bool)foe, ragdoll.position, ragdoll.localScale.x, Angle(ragdoll.right)));
            Run(0.02f);
            // One frame later the ragdoll is launched upward faster than 50.
            Assert.True(ragdoll.GetComponent<Rigidbody2D>().velocity.y > 50);
            Run(4.9f);
            Assert.True(ragdoll);
            Run(0.2f);
            // At 4.94 s after spawning the ragdoll is still there. At 5.14 s it exists only when
            // InfiniteRagdolls is 1.
            Assert.Equal(infinite == 1, (bool)ragdoll);
        }
    }

    static enemyWeapon EnemyWeapon(string name, float x)
    {
        GameObject o = Level.Add(name, null, new Vector3(x, 0.5f, 0));
        o.AddComponent<SpriteRenderer>();
        enemyWeapon gun = o.AddComponent<enemyWeapon>();
        // The muzzle tip sits 0.8 to the left, and the flash and bullet prefabs are named after
        // the weapon. This lets each weapon's clones be found by name. The bullet has no gravity,
        // so its velocity keeps its firing direction.
        gun.tip = Level.Add("Tip", o.transform, new Vector3(-0.8f, 0, 0));
        gun.muzzleFlash = Engine.Prefab(name + " Flash");
        gun.bullet = Engine.Prefab(name + " Bullet");
        gun.bullet.AddComponent<Rigidbody2D>().gravityScale = 0;
        return gun;
    }

    [Fact]
    public void EnemyWeaponFiresWithinDetectionDistanceAfterItsDelay()
    {
        Ground();
        Player(0.5f);
        EnemyWeapon("Near", 10);
        EnemyWeapon("Far", 16);
        // The player is at x 0, so Near is 10 away and Far 16. Near has not fired at 0.98 s but
        // has by 1.06 s, and its bullet heads left towards the player.
        Run(0.98f);
        Assert.Null(GameObject.Find("Near Bullet(Clone)"));
        Run(0.08f);
        Assert.True(GameObject.Find("Near Bullet(Clone)").GetComponent<Rigidbody2D>().velocity.x < 0);
        Assert.NotNull(GameObject.Find("Near Flash(Clone)"));
        Run(2);
        // Far has not fired after 3 s, so it is outside detection distance.
        Assert.Null(GameObject.Find("Far Bullet(Clone)"));
    }

    static door Door(PlayerMovement player, bool entrance)
    {
        // A 1 by 2 trigger on layer 2, placed over the player.
        door exit = Level.Box("Door", player.transform.position, new Vector2(1, 2), 2, true).AddComponent<door>();
        exit.entrance = entrance;
        return exit;
    }

    [Fact]
    public void ExitDoorFadesLoadsTheNextLevelAndRaisesTheSavedLevelAndAnEntranceDoesNothing()
    {
        SceneManager.LoadScene(3);
        PlayerMovement player = Player();
        Door(player, true);
        // A whole second on an entrance door must change nothing. The checks below would fail if
        // it had started a load.
        Run(1);
        Door(player, false);
        Run(0.1f);
        Assert.True(player.transform.Find("Canvas").Find("Level Fader").GetComponent<Animation>().IsPlaying("Level Fade Out"));
        // The fade has started after 0.1 s, but the scene is still index 3.
        Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
        Run(0.5f);
        // 0.6 s after touching the exit, index 4 is loaded and the saved Level is 3.
        Assert.Equal((4, 3), (SceneManager.GetActiveScene().buildIndex, PlayerPrefs.GetInt("Level")));

        PlayerPrefs.SetInt("Level", 5);
        player = Player();
        Door(player, false).resetLevel = true;
        Run(0.6f);
        // With resetLevel and a saved Level of 5, the door reloads index 4, destroys the player
        // and leaves the saved Level at 5.
        Assert.Equal((false, 4, 5), ((bool)player, SceneManager.GetActiveScene().buildIndex, PlayerPrefs.GetInt("Level")));
    }

    [Fact]
    public void PlatformWaitsForThePlayerThenCarriesItThereAndBackWaitingAtEachEnd()
    {
        // The platform is 3 wide with its top at y 0. It moves 2 along x at speed 4, waits 0.2 s
        // at each end and starts only on contact.
        MovingPlatform platform = Level.Box("Platform", new Vector3(0, -0.5f, 0), new Vector2(3, 1)).AddComponent<MovingPlatform>();
        platform.movementDistance = new Vector2(2, 0);
        platform.movementSpeed = 4;
        platform.delay = 0.2f;
        platform.startOnCollision = true;
        Run(0.5f);
        // After 0.5 s with nothing on it, the platform has not moved.
        Assert.Equal(0, platform.transform.position.x);
        PlayerMovement player = Player(0.5f);
        var path = new List<float>();
        for (int i = 0; i < 100; i++)
        {
            Run(0.02f, 20);
            path.Add(platform.transform.position.x);
            // Each frame the player's x must match the platform's, so the player is carried along.
            Assert.Equal(path[i], player.transform.position.x, 0.001f);
        }
        int back = path.IndexOf(0);
        // At least 4 frames resting at x 2 before the return, and at least 4 at 0 after it.
        Assert.True(path.Take(back).Count(x => x == 2) >= 4 && path.Skip(back).TakeWhile(x => x == 0).Count() >= 4);
        // Speed 4 moves 0.08 per frame, and path[12] is the 13th frame, so 13 × 0.08 = 1.04. This
        // also means the platform moves from the very first frame.
        Assert.Equal(1.04f, path[12], 0.001f);
    }
}

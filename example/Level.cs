/*
 * Builds level objects as GameObject hierarchies and fills in the scripts' fields. Add makes a
 * child posed relative to its parent, and Box makes a root object with a 2D box collider. Player
 * and Turret combine the two into a player with weapon, movement and camera pieces, and into a
 * turret with its bullet.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Rendering;

// Builds the pieces of a level from the game's scripts, laid out as the game's scenes lay them out.
public static class Level
{
    public static GameObject Add(string name, Transform parent, Vector3 localPosition = default, int layer = 0)
    {
        var o = new GameObject(name) { layer = layer };
        // SetParent keeps the world pose, so the pose is set after it, relative to the parent;
        // with a null parent, as Box passes, localPosition is the world position.
        o.transform.SetParent(parent);
        o.transform.localPosition = localPosition;
        o.transform.localRotation = Quaternion.identity;
        return o;
    }

    public static GameObject Box(string name, Vector3 position, Vector2 size, int layer = 0, bool trigger = false)
    {
        GameObject o = Add(name, null, position, layer);
        BoxCollider2D box = o.AddComponent<BoxCollider2D>();
        box.size = size;
        box.isTrigger = trigger;
        return o;
    }

    // The player stands on a box whose centre is at position; its weapon fires along the world's right.
    public static PlayerMovement Player(Vector3 position)
    {
        GameObject player = Box("Player", position, new Vector2(1, 1), 8);
        Transform body = Add("Body", player.transform).transform;
        body.gameObject.AddComponent<AimConstraint>();
        Transform arm = Add("Arm", body).transform;
        arm.localRotation = Quaternion.Euler(0, 0, -90);
        GameObject gun = Add("Weapon", arm);
        gun.AddComponent<Animation>();
        PlayerWeapon weapon = gun.AddComponent<PlayerWeapon>();
        weapon.weapon = gun.transform;
        weapon.weaponTip = Add("Tip", gun.transform, new Vector3(0.8f, 0, 0)).transform;
        // Engine.Prefab objects stay out of the scene, so only copies made from them take part in
        // frames.
        weapon.hitObject = Engine.Prefab("Hit");
        weapon.muzzleFlash = Engine.Prefab("Muzzle Flash");
        weapon.shootSound = new AudioClip(0.05f);
        weapon.maxAmmo = 8;
        weapon.reloadTime = 0.3f;
        weapon.reloadAnimation = "Reload";
        Transform canvas = Add("Canvas", player.transform).transform;
        Add("Level Fader", canvas).AddComponent<Animation>();
        GameObject cam = Add("Virtual Camera", player.transform, new Vector3(0, 0, -10));
        cam.AddComponent<CinemachineBasicMultiChannelPerlin>();
        new GameObject("Main Camera").AddComponent<Camera>();
        player.AddComponent<Animator>();
        player.AddComponent<SpriteRenderer>();
        PlayerMovement movement = player.AddComponent<PlayerMovement>();
        movement.speed = 5;
        movement.jumpForce = 400;
        // If read as a layer mask, one bit per layer (1 << layer), 1 admits only layer 0, which
        // Box gives by default and the ground has.
        movement.jumpableLayers = 1;
        movement.damageVolume = new GameObject("Damage Volume").AddComponent<Volume>();
        // PlayerCamera is not added in this method, so aim is found only if a RequireComponent on
        // an added script brings it in.
        PlayerCamera aim = player.GetComponent<PlayerCamera>();
        aim.followTarget = Add("Aim Target", player.transform).transform;
        aim.cam = cam.AddComponent<CinemachineVirtualCamera>();
        aim.cameraProblemOverlays = new[] { Add("Overlay 1", canvas), Add("Overlay 2", canvas) };
        System.Array.ForEach(aim.cameraProblemOverlays, o => o.SetActive(false));
        return movement;
    }

    // A turret on the ground facing left, its tip outside its own box, with its bullet prefab.
    public static turret Turret(Vector3 position)
    {
        GameObject o = Box("Turret", position, new Vector2(1, 1));
        o.AddComponent<AudioSource>();
        turret t = o.AddComponent<turret>();
        t.tip = Add("Tip", o.transform, new Vector3(0.8f, 0, 0));
        t.chargeClip = new AudioClip(0.5f);
        t.bullet = Engine.Prefab("Bullet");
        // This goes on the prefab, so each copy Instantiate makes of the bullet carries a
        // turretBullet with damage 10 and the Trail child.
        t.bullet.AddComponent<turretBullet>().damage = 10;
        Add("Trail", t.bullet.transform).AddComponent<ParticleSystem>();
        return t;
    }
}

/*
 * Runs the player's movement, jumping, health and death. Update reads input and sets horizontal
 * velocity directly, checks the ground for jumps with a coyote window, mirrors the child sprite
 * toward the camera follow target, and drives the animator and the damage post-process volume.
 * FixedUpdate adds extra gravity while falling. Death, started by zero health or a layer-3
 * trigger, turns off physics and animation, fades out and reloads the active scene after half a
 * second. The PlayerCamera on the same object supplies the follow target used for facing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Animations;
using Cinemachine;
using UnityEngine.Rendering;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(PlayerCamera))]
public class PlayerMovement : MonoBehaviour
{
    public float speed;

    public float airControl;

    public float downGravityModifier = 1.6f;

    public float jumpForce;
    public int jumpAmount = 1;

    /// <summary>
    /// Seconds after leaving ground during which a jump is still accepted.
    /// </summary>
    public float coyoteJumpTime = 0.1f;

    public LayerMask jumpableLayers;

    Rigidbody2D rb;
    PlayerCamera pc;

    public Volume damageVolume;

    public int maxHealth = 100;

    public Transform hips;

    bool onGround;

    /// <summary>
    /// Grows every frame in the air and resets to 0 on ground.
    /// </summary>
    float timeOffGround;

    int jumps;

    int health;
    /// <summary>
    /// Set by Death; stops Update from starting another Death while health stays at or below zero.
    /// </summary>
    bool dying;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        pc = GetComponent<PlayerCamera>();
        health = maxHealth;
        dying = false;
    }

    void Update()
    {
        // Weight rises as health falls: 75 of 100 gives 0.25, 0 gives full effect.
        damageVolume.weight = 1 - (float)health / maxHealth;

        if(health <= 0 && !dying)
        {
            StartCoroutine(Death());
        }

        // Grounded when a 0.1-radius circle cast reaches jumpableLayers within 0.75 units below
        // the player.
        onGround = Physics2D.CircleCast(transform.position, 0.1f, -transform.up, 0.75f, jumpableLayers);

        if (!onGround)
            timeOffGround += Time.deltaTime;
        else
        {
            timeOffGround = 0;
            jumps = 0;
        }

        float horizontalInput = Input.GetAxis("Horizontal");

        rb.velocity = new Vector2(horizontalInput * speed, rb.velocity.y);

        if (pc.followTarget.localPosition.x > 0)
        {
            transform.GetChild(0).localScale = Vector3.one;
        }
        if (pc.followTarget.localPosition.x < 0)
        {
            // Scale (1, -1, 1) flips the child vertically to face left; the next line points the
            // AimConstraint's up vector the same way.
            transform.GetChild(0).localScale = Vector3.one + Vector3.down * 2;
        }

        GetComponentInChildren<AimConstraint>().upVector = Vector3.up * transform.GetChild(0).localScale.y;

        if (!dying)
            transform.GetChild(0).rotation = Quaternion.Euler(0, 0, -15 * horizontalInput + 90);

        if (Input.GetButtonDown("Jump"))
        {
            // Both limits apply, and timeOffGround keeps growing in the air, so jumps are only
            // accepted during the first coyoteJumpTime seconds off ground.
            if (timeOffGround <= coyoteJumpTime && jumps < jumpAmount)
            {
                jumps += 1;

                // Clearing vertical speed first makes each jump the same height whatever the
                // current fall speed.
                rb.velocity = new Vector2(rb.velocity.x, 0);

                rb.AddForce(jumpForce * transform.up);
            }
        }

        GetComponent<Animator>().SetFloat("Horizontal", !onGround ? 0 : Mathf.Abs(horizontalInput));
        GetComponent<Animator>().SetFloat("Vertical", onGround ? 0 : GetComponent<Rigidbody2D>().velocity.y / 3);

        if (dying)
            GetComponent<SpriteRenderer>().color = Color.Lerp(GetComponent<SpriteRenderer>().color, new Color(120 / 255f, 0, 0), Time.deltaTime);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Layer-3 triggers kill at once, whatever the health.
        if (collision.gameObject.layer == 3)
        {
            StartCoroutine(Death());
        }
    }

    private void FixedUpdate()
    {
        if(rb.velocity.y < 0)
        {
            // While falling, adds (downGravityModifier - 1) of Physics.gravity per second: 0.6
            // extra at the default 1.6.
            rb.velocity += (Vector2)(Physics.gravity * (downGravityModifier - 1)) * Time.fixedDeltaTime;
        }
    }

    IEnumerator Death()
    {
        dying = true;

        rb.simulated = false;
        GetComponent<Animator>().enabled = false;

        // Expects a Canvas under the root holding a Level Fader with a "Level Fade Out" clip.
        transform.root.Find("Canvas").Find("Level Fader").GetComponent<Animation>().Play("Level Fade Out");

        yield return new WaitForSeconds(0.5f);

        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>
    /// Only lowers health; Update starts Death on the frame health reaches zero or below.
    /// </summary>
    public void Damage(int amount)
    {
        health -= amount;
    }
}

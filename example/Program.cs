/*
 * Drives the engine by hand. After setup, each pass sets the inputs for the current time, runs one
 * 0.02 s Step and prints whatever differs from the values kept from the pass before. The loop ends
 * once the active scene leaves index 2 or the player object is destroyed.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

// The start: builds level 2 from the game's scripts, plays scripted input frame by frame (run toward
// the turret, fire, jump, reach the exit door) and prints what the game does.
class Program
{
    static void Main()
    {
        SceneManager.LoadScene(2);
        Level.Box("Ground", new Vector3(10, -0.5f, 0), new Vector2(30, 1));
        PlayerMovement player = Level.Player(new Vector3(0, 0.5f, 0));
        turret turret = Level.Turret(new Vector3(8, 0.5f, 0));
        Level.Box("Exit Door", new Vector3(13, 1, 0), new Vector2(1, 2), 2, true).AddComponent<door>().entrance = false;
        Input.mousePosition = new Vector3(1460, 540, 0);

        float turretHealth = turret.health, damage = 0, rise = 0, time = 0;
        GameObject lastShot = null;
        while (SceneManager.GetActiveScene().buildIndex == 2 && player)
        {
            // Right is held except from 1 to 1.5 s, when the player stands and holds Fire1; Jump
            // is held for about five frames from 1.8 s.
            Input.SetAxis("Horizontal", time < 1 || time > 1.5f ? 1 : 0);
            Input.SetButton("Fire1", time > 1 && time < 1.5f);
            Input.SetButton("Jump", time > 1.8f && time < 1.9f);
            Engine.Step(0.02f);
            time += 0.02f;
            if (!player)
                break;
            Rigidbody2D body = player.GetComponent<Rigidbody2D>();
            GameObject shot = GameObject.Find("Shoot Sound");
            string at = $"{time:F2}s:";
            if (shot && shot != lastShot)
                Console.WriteLine($"{at} shot");
            if (turretHealth > 0 && turret.health != turretHealth)
                Console.WriteLine($"{at} turret hit, health {turretHealth = turret.health}" + (turret ? "" : ", destroyed"));
            if (player.damageVolume.weight != damage)
                Console.WriteLine($"{at} player hit, health {(1 - (damage = player.damageVolume.weight)) * player.maxHealth}");
            // Reported when upward speed follows a frame at rest or falling.
            if (rise <= 0 && body.velocity.y > 0)
                Console.WriteLine($"{at} jumped");
            (lastShot, rise) = (shot, body.velocity.y);
        }
        Console.WriteLine($"{time:F2}s: active build index {SceneManager.GetActiveScene().buildIndex}, saved Level {PlayerPrefs.GetInt("Level")}");
    }
}

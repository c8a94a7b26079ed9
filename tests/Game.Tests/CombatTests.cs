/*
 * Runs small battles in the game runtime and checks how units hurt, shoot and die, then checks the
 * rules under those battles one unit at a time. The constructor adds a kill counter to the static
 * KillNotifier.onEnemyKilled event and Dispose removes it, so each test instance counts only its
 * own kills. Battle tests start a fight with Play.Battle using units built by At. Fight then steps
 * it one frame at a time, running watch actions made by Drops and Shots and reading the result
 * text. Rule tests load a bare Field, place units with Spawn, and drive single blows, shots or
 * blasts, reaching private members such as Shoot and attackTimer by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static CustomBattleData;
using Object = UnityEngine.Object;

/// <summary>
/// Jobs 13-17: each kind of unit fights a small battle in the runtime (versus, spectate only) and
/// the loser falls through the game's damage code; then the rules that code rests on.
/// </summary>
public class CombatTests : IDisposable
{
    /// <summary>
    /// Raised by countKill. A test that runs two battles resets it by hand, because the
    /// subscription lasts for the whole instance.
    /// </summary>
    int kills;
    /// <summary>
    /// Kept in a field so that Dispose removes this same delegate. A new lambda there would not
    /// match, and this one would stay on the static event and count kills from later tests.
    /// </summary>
    readonly EventHandler countKill;

    public CombatTests()
    {
        countKill = (sender, e) => kills++;
        KillNotifier.onEnemyKilled += countKill;
    }

    /// <summary>
    /// xUnit calls Dispose after each test because the class implements IDisposable.
    /// </summary>
    public void Dispose() { KillNotifier.onEnemyKilled -= countKill; }

    /// <summary>A unit of the database at (x, 0, z) facing yaw; a guard keeps its place (guard mode, quarter range).</summary>
    static CustomBattleObject At(int id, float x, float z, float yaw, bool guard = false)
    {
        // The position is at ground height y 0 and the rotation is a yaw only. The guard flag goes
        // in both the fourth and seventh places, and the two flags between them stay false.
        return new CustomBattleObject(id, new SerializableVector3(x, 0, z), new SerializableVector3(0, yaw, 0), guard, false, false, guard);
    }

    /// <summary>
    /// Looks the unit up by its clone name, so that name must be unique in the scene. Tests with
    /// two units of the same kind use FindObjectsOfType instead.
    /// </summary>
    static HealthComponent Health(string unit) { return GameObject.Find(unit).GetComponent<HealthComponent>(); }

    /// <summary>
    /// Plays the started battle frame by frame (watch runs after each) until the end panel shows a
    /// result, which it returns.
    /// </summary>
    static string Fight(int seconds, Action watch = null)
    {
        // At 50 frames per second, 60 seconds gives 3000 frames.
        for (int frame = 1; frame <= seconds * 50; frame++)
        {
            Play.Do("frames 1");
            watch?.Invoke();
            // watch runs on every frame, but the result is read only on every 25th frame. A battle
            // that ends is therefore noticed up to 24 frames late.
            if (frame % 25 != 0) continue;
            // Strips the prefix from the line, so "text ResultText: Red guys won!" gives "Red guys
            // won!".
            string result = Play.Show().FirstOrDefault(l => l.StartsWith("text ResultText: "));
            if (result != null) return result.Substring("text ResultText: ".Length);
        }
        // Returns null when no result shows within the time, and the caller's Assert.Equal then
        // fails showing null.
        return null;
    }

    /// <summary>Every drop of the unit's health, as watch records it.</summary>
    static Action Drops(HealthComponent unit, List<float> drops)
    {
        // The starting health is taken when Drops is called, so the watcher must be built after
        // the battle starts and before Fight runs.
        float last = unit.Health;
        return () =>
        {
            // Any change counts, a rise too, which would give a negative drop.
            if (unit.Health == last) return;
            // Each drop is rounded to two places so it can be compared with exact values. For
            // example, 100 falling to 65 records 35.
            drops.Add((float)Math.Round(last - unit.Health, 2));
            last = unit.Health;
        };
    }

    /// <summary>The names of the projectiles fired so far, each once.</summary>
    static Action Shots(List<string> shots)
    {
        // Tracks projectiles by reference, so each projectile is named once however many frames it
        // stays alive.
        HashSet<Projectile> seen = new HashSet<Projectile>();
        return () =>
        {
            // Only projectiles alive at the moment of the call are found. One that appears and
            // vanishes within a single frame step is not seen.
            foreach (Projectile p in Object.FindObjectsOfType<Projectile>())
                if (seen.Add(p)) shots.Add(p.name);
        };
    }

    [Fact]
    public void HeavyArmorWalksSlowerAndOutlastsLightArmor()
    {
        // The two units stand 10 apart on z, facing each other with yaws 90 and -90.
        Play.Battle(At(4, 150, 156, 90), At(102, 150, 146, -90));
        HealthComponent light = Health("Ally_LightArmored_Swordsman(Clone)");
        // Bounds are 3.5 ± 0.51 (2.99 to 4.01) for the knight and 4.5 ± 0.51 (3.99 to 5.01) for
        // the light unit.
        Assert.InRange(GameObject.Find("Enemy_HeavyArmored_Knight(Clone)").GetComponent<AI>().movementSpeed, 5 * 0.7f - 0.51f, 5 * 0.7f + 0.51f);
        Assert.InRange(light.GetComponent<AI>().movementSpeed, 5 * 0.9f - 0.51f, 5 * 0.9f + 0.51f);
        List<float> drops = new List<float>();

        // Only the light unit's health is watched.
        Assert.Equal("Red guys won!", Fight(60, Drops(light, drops)));
        // Every blow of the knight's sword (35, cutting) came through the helmet's share.
        Assert.All(drops, d => Assert.Equal(35 * Armor.cutWeaponMultiplier, d, 2));
        // Tested with <= 0 because the last blow can take health below zero.
        Assert.True(light.Health <= 0);
        // The death reached KillNotifier exactly once.
        Assert.Equal(1, kills);
    }

    [Fact]
    public void BrawlersFightWithTheirFists()
    {
        // The two brawlers stand 6 apart.
        Play.Battle(At(5, 150, 154, 90), At(105, 150, 148, -90));
        HealthComponent red = Health("Enemy_Brawler(Clone)"), blue = Health("Ally_Brawler(Clone)");
        List<float> drops = new List<float>();
        // Delegate + joins the two watchers into one Action, and both write into the same list, so
        // drops from either side are mixed.
        Action watchBoth = Drops(red, drops) + Drops(blue, drops);

        string result = Fight(60, watchBoth);
        // Either side may win, so the loser is chosen from the result text.
        Assert.Contains(result, new[] { "Red guys won!", "Blue guys won!" });
        Assert.True((result == "Red guys won!" ? blue : red).Health <= 0);
        Assert.All(drops, d => Assert.Equal(0, d % 12)); // punches (12, no armour), one or both fists
    }

    [Fact]
    public void ArrowsFlyHitAndKillACharge()
    {
        // Three archers stand in a row at z 175 and the swordsman stands 25 away at z 150.
        Play.Battle(At(6, 146, 175, 90), At(6, 150, 175, 90), At(6, 154, 175, 90), At(101, 150, 150, -90));
        HealthComponent swordsman = Health("Ally_Swordsman(Clone)");
        List<float> drops = new List<float>();
        List<string> shots = new List<string>();

        Assert.Equal("Red guys won!", Fight(60, Drops(swordsman, drops) + Shots(shots)));
        // Every projectile seen during the fight must be an arrow.
        Assert.All(shots, s => Assert.Equal("Arrow(Clone)", s));
        Assert.All(drops, d => Assert.Equal(25, d)); // arrows only
        Assert.True(swordsman.Health <= 0);
    }

    [Fact]
    public void CrossbowsSlingsAndHandCannonsKeepFiring()
    {
        // Same layout as the archer battle, with three different shooters.
        Play.Battle(At(8, 146, 172, 90), At(9, 150, 172, 90), At(10, 154, 172, 90), At(101, 150, 150, -90));
        HealthComponent swordsman = Health("Ally_Swordsman(Clone)");
        List<float> drops = new List<float>();
        List<string> shots = new List<string>();

        Assert.Equal("Red guys won!", Fight(60, Drops(swordsman, drops) + Shots(shots)));
        // The crossbow shoots again once OnReloadingFinished has come.
        Assert.True(shots.Count(s => s == "Bolt(Clone)") >= 2, string.Join(", ", shots));
        Assert.Contains("SlingStone(Clone)", shots);
        Assert.Contains("Bullet(Clone)", shots);
        // Each drop must be one of three values. Exact float matching works because Drops rounds
        // to two places.
        Assert.All(drops, d => Assert.Contains(d, new[] { 45f, 20f, 60f }));
        Assert.True(swordsman.Health <= 0);
    }

    [Fact]
    public void ShieldStopsArrowsTheBodyDoesNot()
    {
        Play.Battle(At(106, 146, 172, -90), At(106, 150, 172, -90), At(106, 154, 172, -90), At(4, 150, 152, 108.4f, guard: true));
        // The knight keeps his place, turned so the shield on his left arm is between him and the archers.
        HealthComponent knight = Health("Enemy_HeavyArmored_Knight(Clone)");
        // Arrows stuck in the shield become its children and are counted there by name.
        Transform shield = knight.GetComponentInChildren<Shield>().transform;
        int blocked = 0;
        float last = knight.Health;
        Action watch = () =>
        {
            // Enumerating a Transform gives its direct children.
            int inShield = shield.Cast<Transform>().Count(t => t.name == "Arrow(Clone)");
            // When a new arrow shows up in the shield, health must equal the value from one frame
            // earlier: the blocked arrow did no damage.
            if (inShield > blocked)
            {
                Assert.Equal(last, knight.Health);
                blocked = inShield;
            }
            // Updated every frame, so the comparison is always with the frame just before.
            last = knight.Health;
        };

        // 90 seconds is 4500 frames. The knight still dies, from arrows that reach his body.
        Assert.Equal("Blue guys won!", Fight(90, watch));
        Assert.True(blocked > 0);
        Assert.True(knight.Health <= 0);
    }

    [Fact]
    public void PoisonKeepsHurtingEverySecond()
    {
        // The held swordsman stands 20 away from the poison archer.
        Play.Battle(At(7, 150, 172, 90), At(101, 150, 152, -90, guard: true));
        HealthComponent swordsman = Health("Ally_Swordsman(Clone)");
        // Steps up to 1500 frames (30 seconds) until the first hit lands. That hit alone must take
        // 15.
        for (int frame = 0; frame < 1500 && swordsman.Health == 100; frame++) Play.Do("frames 1");
        Assert.Equal(100 - 15, swordsman.Health); // the poisoned arrow itself
        // The first tick must come within 55 frames of the hit, leaving 81 health.
        Play.Do("frames 55");
        Assert.Equal(100 - 15 - 4, swordsman.Health);
        // The next tick comes after 50 more frames, one second at 50 frames per second, leaving
        // 77.
        Play.Do("frames 50");
        Assert.Equal(100 - 15 - 8, swordsman.Health);

        Assert.Equal("Red guys won!", Fight(60));
        Assert.True(swordsman.Health <= 0);
    }

    [Fact]
    public void SpearThrowerThrowsOnceThenFightsWithFists()
    {
        // The thrower stands 18 from the held brawler.
        Play.Battle(At(11, 150, 170, -90), At(105, 150, 152, -90, guard: true));
        SpearThrower_AI thrower = GameObject.Find("Enemy_SpearThrower(Clone)").GetComponent<SpearThrower_AI>();
        // The spear object is taken before the fight so it can be followed after it leaves the
        // thrower.
        GameObject spear = thrower.spear;
        HealthComponent brawler = Health("Ally_Brawler(Clone)");
        List<float> drops = new List<float>();
        Transform stuckIn = null;
        // Delegates run in the order they were joined, so on the frame of the first drop, Drops
        // has already added it when the second watcher records the root of the spear's hierarchy.
        Action watch = Drops(brawler, drops) + (() => { if (drops.Count == 1 && stuckIn == null) stuckIn = spear.transform.root; });

        Assert.Equal("Red guys won!", Fight(60, watch));
        Assert.Equal(60, drops[0]); // the spear, stuck in him by FreezeOnImpact
        Assert.Same(brawler.transform, stuckIn);
        // After the throw, attackDistance has been switched to afterThrowAttackDistance.
        Assert.Equal(thrower.afterThrowAttackDistance, thrower.attackDistance);
        Assert.All(drops.Skip(1), d => Assert.Equal(0, d % 12)); // then fists
        Assert.True(brawler.Health <= 0);
    }

    [Fact]
    public void GrenadesHurtEveryUnitInRange()
    {
        // The two held swordsmen stand 2 apart and 10 from the thrower.
        Play.Battle(At(12, 150, 162, -90), At(101, 149, 152, -90, guard: true), At(101, 151, 152, -90, guard: true));
        // Both units have the same name, so GameObject.Find could return only one of them.
        HealthComponent[] pair = Object.FindObjectsOfType<HealthComponent>().Where(h => h.name == "Ally_Swordsman(Clone)").ToArray();
        float[] last = pair.Select(h => h.Health).ToArray();
        int blasts = 0;
        Action watch = () =>
        {
            // Counts a blast on a frame when both units lost health compared with the previous
            // frame. last is indexed by each unit's place in pair.
            if (pair.All(h => h.Health < last[Array.IndexOf(pair, h)])) blasts++;
            last = pair.Select(h => h.Health).ToArray();
        };

        Assert.Equal("Red guys won!", Fight(60, watch));
        Assert.True(blasts > 0);
        Assert.All(pair, h => Assert.True(h.Health <= 0));
        // Both deaths reached KillNotifier.
        Assert.Equal(2, kills);
    }

    [Fact]
    public void HorsemanRidesDownAManAndAHorseArchersRiderFallsWithHisHorse()
    {
        Play.Battle(At(13, 150, 175, -90), At(101, 150, 150, -90));
        HealthComponent swordsman = Health("Ally_Swordsman(Clone)");
        List<float> drops = new List<float>();
        Assert.Equal("Red guys won!", Fight(60, Drops(swordsman, drops)));
        Assert.All(drops, d => Assert.Equal(45, d)); // the rider's lance
        Assert.True(swordsman.Health <= 0);

        // This is a second battle in the same instance, and countKill is still subscribed.
        kills = 0;
        // The horse archer faces two swordsmen 2 apart.
        Play.Battle(At(14, 150, 175, -90), At(101, 149, 150, -90), At(101, 151, 150, -90));
        HealthComponent horse = Health("Enemy_HorseArcher(Clone)");
        // The rider is taken from Horse_AI before the fight so it can still be checked after the
        // horse dies.
        GameObject rider = horse.GetComponent<Horse_AI>().rider;
        HealthComponent riderHealth = rider.GetComponent<HealthComponent>();
        List<string> shots = new List<string>();
        Assert.Equal("Blue guys won!", Fight(60, Shots(shots)));
        Assert.Contains("Arrow(Clone)", shots);
        Assert.True(horse.Health <= 0);
        Assert.True(riderHealth.Health > 0); // not killed by a blow: it fell with the horse
        // Its shooting and unit components have been removed from the rider.
        Assert.Null(rider.GetComponent<Distance_AI>());
        Assert.Null(rider.GetComponent<Unit>());
        Assert.Equal(2, kills); // the horse and its rider
    }

    [Fact]
    public void ElephantsTrampleAndTheirRidersShootOrThrow()
    {
        // Each id starts a new battle in turn. kills is not checked here, so it is not reset.
        foreach (int elephant in new[] { 15, 16, 17 })
        {
            // The elephant stands 28 from the held swordsman.
            Play.Battle(At(elephant, 150, 180, -90), At(101, 150, 152, -90, guard: true));
            HealthComponent swordsman = Health("Ally_Swordsman(Clone)");
            List<float> drops = new List<float>();
            List<string> shots = new List<string>();

            Assert.Equal("Red guys won!", Fight(60, Drops(swordsman, drops) + Shots(shots)));
            Assert.True(swordsman.Health <= 0);
            // Trample 33 (ElephantBodyPart); the archer's arrows do double damage; a thrown spear 100.
            float[] expected = elephant == 15 ? new[] { 33f } : elephant == 16 ? new[] { 33f, 50f } : new[] { 33f, 100f };
            Assert.All(drops, d => Assert.Contains(d, expected));
            if (elephant == 16) Assert.Contains("Arrow(Clone)", shots);
            if (elephant == 17) Assert.Contains(100f, drops); // the rider let a spear go (ThrowSpear)
        }
    }

    // The rules the battles rest on, unit by unit.

    /// <summary>A bare world: the main menu with flat ground at y = 0 and no unit manager to give targets.</summary>
    internal static void Field()
    {
        // The menu scene, which has no unit manager, gives units no targets of their own.
        Play.Scene("MainMenu");
        GameObject ground = new GameObject("Ground");
        // The box is centred at y -0.5 with height 1, so its top is at y 0. Being 100 by 100, it
        // spans 100 to 200 in x and z, which covers every spawn point used.
        ground.layer = LayerMask.NameToLayer("TerrainPlane");
        ground.transform.position = new Vector3(150, -0.5f, 150);
        ground.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);
    }

    /// <summary>A unit of the database put down in the field.</summary>
    static T Spawn<T>(int id, float x, float z, float yaw) where T : Component
    {
        // Looks up the prefab by id in the troop dictionary and places it on the ground at the
        // given yaw.
        return Object.Instantiate(CustomBattleEditor.getTroopDictionary()[id], new Vector3(x, 0, z), Quaternion.Euler(0, yaw, 0)).GetComponent<T>();
    }

    /// <summary>The attacker swings at the victim (standing in its reach) until the victim's health drops.</summary>
    static float FirstBlow(AI attacker, HealthComponent victim)
    {
        float before = victim.Health;
        // Sends the attacker to the victim's Unit, then steps up to 300 frames (6 seconds) until
        // health changes.
        attacker.moveToTarget(victim.GetComponent<Unit>());
        for (int frame = 0; frame < 300 && victim.Health == before; frame++) Play.Do("frames 1");
        // Stopped so that it makes no further swings after the measured one.
        attacker.stopMoving();
        // Returns 0 if no blow lands within 300 frames.
        return before - victim.Health;
    }

    [Fact]
    public void SwordHurtsOnlyInsideTheDamageWindowAndDeathEndsTheUnit()
    {
        Field();
        MeleeAI swordsman = Spawn<MeleeAI>(1, 150, 150, 90);
        // The victim stands 1.3 ahead, facing the same way as the swordsman.
        HealthComponent victim = Spawn<HealthComponent>(124, 150, 151.3f, 90);
        // The resting blade reaches into the victim: a touch outside the damage window.
        Play.Do("frames 25");
        // The blade is touching the victim, but no damage window is open.
        Assert.False(swordsman.AttackAllowed);
        Assert.Equal(100, victim.Health);

        // The first real blow takes 35, and the window is open right after.
        Assert.Equal(35, FirstBlow(swordsman, victim));
        Assert.True(swordsman.AttackAllowed);
        Play.Do("frames 60");
        Assert.False(swordsman.AttackAllowed); // one second after enableDamage
        // The victim leaves the blade's reach for 5 frames and comes back after the window has
        // closed. The renewed touch must do nothing, so health stays at 65.
        victim.transform.position += new Vector3(0, 0, 3);
        Play.Do("frames 5");
        victim.transform.position -= new Vector3(0, 0, 3);
        Play.Do("frames 5");
        Assert.Equal(65, victim.Health);

        // 65 falls to 30, then to -5.
        Assert.Equal(35, FirstBlow(swordsman, victim));
        Assert.Equal(35, FirstBlow(swordsman, victim));
        Assert.True(victim.Health <= 0);
        // Two more frames let the components be removed after death.
        Play.Do("frames 2");
        // CharacterBodyParts took the AI and the Unit away; HealthComponent told KillNotifier once.
        Assert.Null(victim.GetComponent<AI>());
        Assert.Null(victim.GetComponent<Unit>());
        Assert.False(victim.GetComponent<Animator>().enabled);
        Assert.Equal(1, kills);
    }

    [Fact]
    public void ArmorLetsThroughItsShareOfCuttingAndBluntBlows()
    {
        Field();
        // Each victim turns its back, so only its body meets the blow.
        HealthComponent light = Spawn<HealthComponent>(102, 150, 151.3f, 90), medium = Spawn<HealthComponent>(103, 160, 151.2f, 90);
        AI sword = Spawn<AI>(1, 150, 150, 90), mace = Spawn<AI>(3, 160, 150, 90);
        Play.Do("frames 5");
        // Compared to three decimal places: 35 × cutWeaponMultiplier for the sword, 40 ×
        // hitWeaponMultiplier for the mace.
        Assert.Equal(35 * Armor.cutWeaponMultiplier, FirstBlow(sword, light), 3);
        Assert.Equal(40 * Armor.hitWeaponMultiplier, FirstBlow(mace, medium), 3);
    }

    [Fact]
    public void ArrowShotByAnArcherHitsAUnitTwentyMetresAway()
    {
        Field();
        // The archer stands 20 m from the victim along z.
        Distance_AI archer = Spawn<Distance_AI>(6, 150, 150, 90);
        HealthComponent victim = Spawn<HealthComponent>(124, 150, 170, 90);
        Play.Do("frames 1");
        List<GameObject> arrows = new List<GameObject>();
        // Shoot is private, so it is taken by reflection and called directly.
        var shoot = typeof(Distance_AI).GetMethod("Shoot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        archer.target = victim.GetComponent<Unit>();
        // Distance_AI's own Shoot, shot after shot (its aim scatters) until one hits.
        for (int shot = 0; shot < 20 && victim.Health == 100; shot++)
        {
            shoot.Invoke(archer, null);
            // The new arrow is the one flying toward +z that is not yet in the list. Single throws
            // if none or more than one matches.
            Projectile arrow = Object.FindObjectsOfType<Projectile>().Single(p => p.GetComponent<Rigidbody>().velocity.z > 0 && !arrows.Contains(p.gameObject));
            arrows.Add(arrow.gameObject);
            // The target stays null while the arrow flies and is set back only before the next
            // call to Shoot.
            archer.target = null;
            Play.Do("frames 40");
            archer.target = victim.GetComponent<Unit>();
        }
        // Exactly one arrow hit, taking 25.
        Assert.Equal(75, victim.Health);
        // The arrow that hit is stuck in the victim's hierarchy.
        Assert.Contains(arrows, a => a.transform.root == victim.transform);
    }

    [Fact]
    public void AnArrowsCentreOfMassLiesInItWhereverItIsShot()
    {
        Field();
        // The arrow starts 5 above the ground and is left to fall for one frame.
        Projectile arrow = Object.Instantiate(Resources.Load<GameObject>("Units/Parts/Arrow"), new Vector3(150, 5, 150), Quaternion.identity).GetComponent<Projectile>();
        Play.Do("frames 1");
        Assert.True(arrow.GetComponent<Collider>().bounds.Contains(arrow.GetComponent<Rigidbody>().worldCenterOfMass));
    }

    [Fact]
    public void PoisonTwiceTicksOnceASecondWithBothDosesUntilDeath()
    {
        Field();
        // The player's character: its health outlives its death, as no AI goes with it.
        HealthComponent victim = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Character"), new Vector3(150, 0, 150), Quaternion.identity).GetComponent<HealthComponent>();
        Play.Do("frames 1");
        // The two doses of 4 stack to 8 per tick.
        victim.addPoison(4);
        victim.addPoison(4);
        // 92 after the first tick, then 84 after one more second.
        Play.Do("frames 55");
        Assert.Equal(100 - 8, victim.Health);
        Play.Do("frames 50");
        Assert.Equal(100 - 16, victim.Health);
        // 84 damage brings health to 0. The ticks that follow must leave it at exactly 0, not
        // below.
        victim.addDamage(84);
        Play.Do("frames 100");
        Assert.Equal(0, victim.Health);
    }

    [Fact]
    public void GrenadeBlastReachesUnitsWithinItsRangeOnly()
    {
        Field();
        // The near unit stands 2 m from the grenade and the far one 5 m.
        HealthComponent near = Spawn<HealthComponent>(124, 152, 150, 0), far = Spawn<HealthComponent>(124, 155, 150, 0);
        Grenade grenade = Object.Instantiate(Resources.Load<GameObject>("Units/Parts/Grenade"), new Vector3(150, 0.3f, 150), Quaternion.identity).GetComponent<Grenade>();
        grenade.deactivated = false; // thrown, as GrenadeThrower_AI does
        Play.Do("frames 20");
        // A destroyed Unity object compares equal to null through ==, which is why == is used and
        // not Assert.Null.
        Assert.True(grenade == null); // it went off on the ground
        // impactDamage × (range - distance) / range: 10 × (4 - 2) / 4 at 2 m; nothing at 5 m.
        Assert.Equal(100 - 5, near.Health, 1);
        Assert.Equal(100, far.Health);
    }

    // The unit AI's own steps: arriving, turning, aiming and throwing.

    /// <summary>The exceptions the engine logs while run runs (a script's Update that throws).</summary>
    internal static List<string> Exceptions(Action run)
    {
        List<string> logged = new List<string>();
        Action<string> sink = UnityEngine.Hosting.Engine.LogSink;
        // Keeps only log lines that start with "Exception".
        UnityEngine.Hosting.Engine.LogSink = s => { if (s.StartsWith("Exception")) logged.Add(s); };
        try { run(); }
        finally { UnityEngine.Hosting.Engine.LogSink = sink; }
        return logged;
    }

    /// <summary>The seconds a projectile just fired takes to cover the ground to the point, at its horizontal speed.</summary>
    static float FlyTime(Rigidbody projectile, Vector3 to)
    {
        Vector3 ground = to - projectile.position, speed = projectile.velocity;
        // Horizontal distance divided by horizontal speed. For example, 20 m at 10 m/s gives 2 s.
        // Height and any change of speed in flight are ignored.
        return new Vector2(ground.x, ground.z).magnitude / new Vector2(speed.x, speed.z).magnitude;
    }

    [Fact]
    public void AUnitOrderedToAPointStopsThereAndEndsItsWalk()
    {
        // A swordsman, a horseman and an elephant, each sent one unit ahead.
        foreach (int id in new[] { 1, 13, 15 })
        {
            // A fresh field for each unit, so earlier units cannot get in the way.
            Field();
            AI unit = Spawn<AI>(id, 150, 150, 90);
            Play.Do("frames 1");
            unit.moveToPoint(new Vector3(150, 0, 151));
            Play.Do("frames 5");
            // Five frames after the order, the walk animation is on.
            Assert.True(unit.animator.GetBool("IsWalking"));

            // 400 frames is 8 seconds.
            Play.Do("frames 400");
            // moveTarget is set back to zero once the unit has arrived.
            Assert.Equal(Vector3.zero, unit.moveTarget);
            Assert.False(unit.animator.GetBool("IsWalking"));
            // The unit stops no more than half a unit short of the point and never past it.
            Assert.InRange(unit.transform.position.z, 150.5f, 151f);
        }
    }

    [Fact]
    public void SlingsAndHandCannonsAimByTheirOwnFlyTimes()
    {
        Field();
        HealthComponent victim = Spawn<HealthComponent>(124, 150, 170, 90);
        var shoot = typeof(Distance_AI).GetMethod("Shoot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        foreach (var (id, curve) in new[] { (9, Distance_AI.slingProjectileFlyTime), (10, Distance_AI.handCannonProjectileFlyTime) })
        {
            Distance_AI shooter = Spawn<Distance_AI>(id, 150, 150, 90);
            Play.Do("frames 1");
            shooter.target = victim.GetComponent<Unit>();
            shoot.Invoke(shooter, null);
            // The only projectile flying toward +z. The previous shot was destroyed before this
            // iteration.
            Rigidbody shot = Object.FindObjectsOfType<Projectile>().Single(p => p.GetComponent<Rigidbody>().velocity.z > 0).GetComponent<Rigidbody>();
            // The spawn distance is 20 m, so the curve is read at 20 and compared to one decimal
            // place.
            Assert.Equal(curve.Evaluate(20), FlyTime(shot, victim.transform.position), 1);
            Object.Destroy(shooter.gameObject);
            Object.Destroy(shot.gameObject);
            // One frame lets the two Destroy calls take effect before the next shooter fires.
            Play.Do("frames 1");
        }
    }

    [Fact]
    public void AnElephantRidersHandCannonOrSlingAimsByItsOwnFlyTime()
    {
        foreach (bool handCannon in new[] { true, false })
        {
            Field();
            Elephant_AI elephant = Spawn<Elephant_AI>(16, 150, 150, 0);
            HealthComponent victim = Spawn<HealthComponent>(124, 150, 175, 90);
            Play.Do("frames 1");
            Distance_ElephantRider_AI rider = elephant.rider.GetComponent<Distance_ElephantRider_AI>();
            // Exactly one of the two weapons is switched on.
            rider.handCannon = handCannon;
            rider.sling = !handCannon;
            elephant.target = victim.GetComponent<Unit>();
            typeof(Distance_ElephantRider_AI).GetMethod("Shoot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(rider, null);
            Rigidbody shot = Object.FindObjectOfType<Projectile>().GetComponent<Rigidbody>();
            // Measured from the shot's start to a point 1.75 above the victim's feet, and the
            // curve is read at that distance.
            float distance = Vector3.Distance(shot.position, victim.transform.position + new Vector3(0, 1.75f, 0));
            AnimationCurve curve = handCannon ? Distance_AI.handCannonProjectileFlyTime : Distance_AI.slingProjectileFlyTime;
            Assert.Equal(curve.Evaluate(distance), FlyTime(shot, victim.transform.position), 1);
        }
    }

    [Fact]
    public void AnElephantWithCorrectAngleSettlesOnItsHeading()
    {
        Field();
        Elephant_AI elephant = Spawn<Elephant_AI>(15, 150, 130, 0);
        HealthComponent victim = Spawn<HealthComponent>(124, 170, 170, 90);
        // Set before the first frame, so the setting is in place before the elephant's first
        // update.
        elephant.correctAngle = true;
        Play.Do("frames 1");
        // Walking at a unit, then at a point: each time it turns to the heading plus 90 degrees and stays there.
        foreach (Action order in new Action[] { () => elephant.moveToTarget(victim.GetComponent<Unit>()), () => elephant.moveToPoint(new Vector3(120, 0, 170)) })
        {
            order();
            // 100 frames let it turn before its heading is checked on each of the next 10 frames.
            Play.Do("frames 100");
            for (int frame = 0; frame < 10; frame++)
            {
                Play.Do("frames 1");
                // The heading points to the target if there is one, otherwise to moveTarget.
                Vector3 to = (elephant.target != null ? elephant.target.transform.position : elephant.moveTarget) - elephant.transform.position;
                // DeltaAngle wraps around, so 359 against 1 counts as 2 degrees.
                Assert.InRange(Mathf.DeltaAngle(Quaternion.LookRotation(to).eulerAngles.y + 90, elephant.transform.eulerAngles.y), -5f, 5f);
            }
        }
    }

    [Fact]
    public void AnElephantSpearThrowerKeepsItsSpearWhenTheTargetGoesAndFallsCleanlyWithItsElephant()
    {
        Field();
        Elephant_AI elephant = Spawn<Elephant_AI>(17, 150, 150, 0);
        Unit victim = Spawn<Unit>(124, 150, 175, 90);
        Play.Do("frames 1");
        SpearThrower_ElephantRider_AI rider = elephant.rider.GetComponent<SpearThrower_ElephantRider_AI>();
        Animator riderAnimator = rider.GetComponent<Animator>();
        // A spear held in this hand is its child.
        Transform hand = rider.GetComponent<CharacterBodyParts>().rightHand.transform;
        elephant.moveToTarget(victim);
        List<string> errors = Exceptions(() =>
        {
            // The throw starts; the target is called off before the spear leaves the hand.
            for (int frame = 0; frame < 200 && riderAnimator.GetInteger("IsThrowing") != 1; frame++) Play.Do("frames 1");
            // Calling off the move clears the target in the middle of the throw.
            elephant.stopMoving();
            Play.Do("frames 40");
        });
        Assert.Empty(errors);
        Assert.Equal(1, hand.childCount);
        // The spear is still the hand's only child and still frozen in place.
        Assert.Equal(RigidbodyConstraints.FreezeAll, hand.GetChild(0).GetComponent<Rigidbody>().constraints);

        // It throws at the next target; the elephant dies just before the rider would take up the next spear.
        var timer = typeof(SpearThrower_ElephantRider_AI).GetField("attackTimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        elephant.moveToTarget(victim);
        errors = Exceptions(() =>
        {
            // Waits until the spear has left the hand.
            for (int frame = 0; frame < 300 && hand.childCount > 0; frame++) Play.Do("frames 1");
            // Then waits until the timer is at most 2 + 0.04, two 0.02-second frames above 2.
            for (int frame = 0; frame < 300 && (float)timer.GetValue(rider) > 2 + 0.04f; frame++) Play.Do("frames 1");
            // Damage far above any health kills the elephant at once.
            elephant.GetComponent<HealthComponent>().addDamage(10000);
            Play.Do("frames 3");
        });
        Assert.Empty(errors);
        // No new spear was taken up, and the rider's AI was removed when it fell.
        Assert.Equal(0, hand.childCount);
        Assert.Null(rider.GetComponent<SpearThrower_ElephantRider_AI>());
    }
}

/*
 * Runs battles built from editor-style placements to test siege weapons and their crews, buildings
 * that carry units, and traps. Each test lays out units and objects with At and starts them
 * through Play.Battle or Play.PlayerBattle. It then advances game time with RunUntil or fixed
 * frame counts and inspects live components together with the lines Play.Show lists. Shown and
 * Prefab compare the scene with the unit prefabs loaded from Resources. The blast test instead
 * spawns prefabs on CombatTests.Field and fires a shell by hand.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static CustomBattleData;
using Object = UnityEngine.Object;

/// <summary>Jobs 18-20 in runtime battles: siege weapons with their crews, buildings with units on them, traps.</summary>
public class SiegeTests
{
    /// <summary>A unit (a guard keeps its place) or, for ids from 100000 on, an object, as the editor saves them.</summary>
    static CustomBattleObject At(int id, float x, float y, float z, bool guard = false)
    {
        SerializableVector3 pos = new SerializableVector3(x, y, z), rot = new SerializableVector3(0, 0, 0);
        // Ids from 100000 up use the object constructor, which takes no guard flag. Lower ids pass
        // guard plus three false flags. Rotation is always zero.
        return id >= 100000 ? new CustomBattleObject(id, pos, rot) : new CustomBattleObject(id, pos, rot, guard, false, false, false);
    }

    /// <summary>Runs frames, half a second at a time, until the condition holds or the game seconds are used up.</summary>
    static bool RunUntil(Func<bool> done, float seconds)
    {
        // Each pass runs 25 frames and counts them as 0.5 s, and the condition is checked before
        // every pass and once more at the end. A condition that is already true therefore runs no
        // frames. With 3 seconds, at most 6 passes run, which is 150 frames.
        for (float t = 0; t < seconds && !done(); t += 0.5f) Play.Do("frames 25");
        return done();
    }

    /// <summary>
    /// Matches instantiated clone names such as "unit Ally_Swordsman(Clone)"; the tests read a unit
    /// missing from the list as killed or fallen.
    /// </summary>
    static bool Shown(string unit) { return Play.Show().Any(l => l.StartsWith("unit " + unit + "(Clone)")); }

    /// <summary>
    /// Reads the unmodified prefab component, so the tests can compare a placed unit's
    /// followDistance against the base value.
    /// </summary>
    static T Prefab<T>(string unit) where T : Component { return Resources.Load<GameObject>("Units/" + unit).GetComponent<T>(); }

    [Fact]
    public void CatapultTurnsToTheUnitItTargetsAndKillsItWithAStone()
    {
        Play.Battle(At(18, 150, 0, 120), At(101, 165, 0, 150, guard: true));
        Catapult_AI catapult = Object.FindObjectOfType<Catapult_AI>();
        Unit swordsman = Object.FindObjectOfType<MeleeAI>().GetComponent<Unit>();
        Assert.True(RunUntil(() => catapult.target == swordsman, 3));
        Assert.True(RunUntil(() => Object.FindObjectsOfType<CatapultProjectile>().Any(p => !p.deactivated), 10), "no stone thrown");
        Vector3 toTarget = swordsman.transform.position - catapult.transform.position;
        // The angle is measured on the horizontal plane only, with height dropped, and must be at
        // most 3 degrees.
        Assert.InRange(Vector3.Angle(catapult.transform.forward, new Vector3(toTarget.x, 0, toTarget.z)), 0f, 3f);

        Assert.True(RunUntil(() => !Shown("Ally_Swordsman"), 4), "the stone missed");
        Assert.True(RunUntil(() => Play.Show().Contains("text ResultText: Red guys won!"), 1));
        // The catapult's control unit must end the battle at full 100 health.
        Assert.Equal(100f, catapult.controlUnit.GetComponent<HealthComponent>().Health);
    }

    [Fact]
    public void EnemiesShootTheCrewNotTheMortarAndWithoutItsCrewTheMortarStops()
    {
        Play.Battle(At(21, 150, 0, 120), At(106, 146, 0, 145, true), At(106, 150, 0, 145, true), At(106, 154, 0, 145, true));
        Mortar_AI mortar = Object.FindObjectOfType<Mortar_AI>();
        GameObject crew = mortar.getControlUnit();
        Distance_AI[] archers = Object.FindObjectsOfType<Distance_AI>();
        Assert.True(RunUntil(() => archers.All(a => a.target != null), 3));
        // All three archers must aim at the crew's GameObject, not at the mortar itself.
        Assert.All(archers, a => Assert.Same(crew, a.target.gameObject));

        Assert.True(RunUntil(() => mortar.getControlUnit() == null, 20), "the crew lives");
        // After two more frames the mortar has no Unit component. For the next 300 frames its
        // shootTimer must stay frozen, and no shell may appear beyond those already present.
        Play.Do("frames 2");
        Assert.Null(mortar.GetComponent<Unit>());
        float timer = mortar.shootTimer;
        MortarProjectile[] fired = Object.FindObjectsOfType<MortarProjectile>();
        Play.Do("frames 300");
        Assert.Equal(timer, mortar.shootTimer);
        Assert.All(Object.FindObjectsOfType<MortarProjectile>(), shell => Assert.Contains(shell, fired));
        Assert.Contains("text ResultText: Blue guys won!", Play.Show());
    }

    [Fact]
    public void AMortarShellsBlastFallsOffWithDistanceAndHitsEachWeaponAndTowerOnce()
    {
        CombatTests.Field();
        // The near unit stands 2 m from where the shell lands, the mortar sits 4.5 m off, and the
        // tower is right under the shell.
        HealthComponent near = Object.Instantiate(CustomBattleEditor.getTroopDictionary()[124], new Vector3(152, 0, 150), Quaternion.identity).GetComponent<HealthComponent>();
        Mortar_AI mortar = Object.Instantiate(CustomBattleEditor.getTroopDictionary()[21], new Vector3(150, 0, 145.5f), Quaternion.identity).GetComponent<Mortar_AI>();
        Tower tower = Object.Instantiate(Resources.Load<GameObject>("Objects/WoodTower"), new Vector3(150, 0, 150), Quaternion.identity).GetComponent<Tower>();
        // Two frames pass before the crew is read through getControlUnit and before the shell is
        // spawned.
        Play.Do("frames 2");
        HealthComponent crew = mortar.getControlUnit().GetComponent<HealthComponent>();
        MortarProjectile shell = Object.Instantiate(Resources.Load<GameObject>("Units/Parts/MortarShell"), new Vector3(150, 0.3f, 150), Quaternion.identity).GetComponent<MortarProjectile>();
        shell.deactivated = false; // fired, as Mortar_AI does
        Play.Do("frames 20");
        Assert.True(shell == null); // it went off on the ground under the tower
        // impactDamage × (range - distance) / range: 12 × (5 - 2) / 5 at 2 m.
        Assert.Equal(100 - 7.2f, near.Health, 1);
        // The mortar's two colliders lie 4.5 m off: its crew takes 12 × 0.5 / 5 once.
        Assert.InRange(crew.Health, 98.7f, 99f);
        // A tenth of one collider's share, none more than 12 × 1.5 / 5 × 0.1.
        Assert.InRange(tower.health, 299.6f, 300f);
    }

    [Fact]
    public void UnitsOnATowerGetPlatformRangesAndFallWithItWhenAMortarShellHitsIt()
    {
        // A tower, an archer and two swordsmen at height 8 on top of it, and a distant mortar that
        // is expected to bring the tower down.
        Play.Battle(At(100001, 150, 0, 160), At(106, 150, 8, 160), At(101, 149, 8, 159), At(101, 151, 8, 161), At(21, 150, 0, 97));
        Tower tower = Object.FindObjectOfType<Tower>();
        Distance_AI archer = Object.FindObjectOfType<Distance_AI>();
        MeleeAI swordsman = Object.FindObjectOfType<MeleeAI>();
        Assert.Equal(3, tower.unitsOnTop.Count);
        Assert.True(archer.isOnPlatform && swordsman.isOnPlatform && !swordsman.moveSlowlyTowardsFarTargets);
        // On the tower the archer's followDistance is twice the prefab's and the swordsman's is a
        // hundredth of it, and the swordsman no longer moves slowly toward far targets.
        Assert.Equal(2 * Prefab<Distance_AI>("Ally_Archer").followDistance, archer.followDistance);
        Assert.Equal(0.01f * Prefab<MeleeAI>("Ally_Swordsman").followDistance, swordsman.followDistance, 4);
        // While the tower stands it is drawn through a combined mesh, with every part's own
        // renderer off.
        GameObject combined = tower.transform.Find("CombinedObject_0").gameObject;
        Assert.NotNull(combined.GetComponent<MeshRenderer>());
        Assert.All(tower.parts, p => Assert.False(p.GetComponent<MeshRenderer>().enabled));

        // A Rigidbody on part 4 is taken as the sign that the tower broke. One frame later every
        // part must be non-kinematic and drawn on its own.
        Assert.True(RunUntil(() => tower.parts[4].GetComponent<Rigidbody>() != null, 30), "the tower stands");
        Play.Do("frames 1");
        Assert.All(tower.parts, p => Assert.False(p.GetComponent<Rigidbody>().isKinematic));
        Assert.All(tower.parts, p => Assert.True(p.GetComponent<MeshRenderer>().enabled));
        // The == null form is used because Unity's overloaded equality makes destroyed objects
        // equal null, which Assert.Null would not detect.
        Assert.True(combined == null && tower.unitPlacementAreas[0].colliderObject == null);
        Assert.False(Shown("Ally_Archer") || Shown("Ally_Swordsman"));
        Assert.True(RunUntil(() => Play.Show().Contains("text ResultText: Red guys won!"), 3));
    }

    [Fact]
    public void AnElephantTramplesAWallDownAndTheArcherOnItFalls()
    {
        Play.Battle(At(100000, 145, 0, 160), At(106, 148, 4, 160), At(15, 148, 0, 135));
        CastleChunk wall = Object.FindObjectOfType<CastleChunk>();
        Distance_AI archer = Object.FindObjectOfType<Distance_AI>();
        Assert.Single(wall.unitsOnTop);
        // On a wall the archer's range factor is 1.5, against 2 on the tower.
        Assert.Equal(1.5f * Prefab<Distance_AI>("Ally_Archer").followDistance, archer.followDistance);

        // The failure message reports how much health the wall kept.
        Assert.True(RunUntil(() => wall.health <= 0, 15), "the wall stands at " + wall.health);
        Play.Do("frames 1");
        Assert.NotNull(wall.parts[0].GetComponent<Rigidbody>());
        // The wall's unit spawn point is destroyed when it falls, while the elephant below
        // survives.
        Assert.True(wall.unitSpawnMiddle == null);
        Assert.False(Shown("Ally_Archer"));
        Assert.True(Shown("Enemy_Elephant"));
    }

    [Fact]
    public void BuildingsFallWhenTheirHealthIsGoneAndTakeEveryoneOnThem()
    {
        // A hwacha on a tower: the weapon has no body to fall, its crew does, and the rest with it.
        Play.Battle(At(100001, 150, 0, 160), At(120, 150, 8, 160), At(101, 148, 8, 158), At(1, 150, 0, 40, true));
        Tower tower = Object.FindObjectOfType<Tower>();
        Assert.Equal(3, tower.unitsOnTop.Count);
        // Taking health minus 1 leaves exactly 1, so no part has a Rigidbody yet. The next single
        // point brings health to zero and breaks the tower.
        tower.addDamage(tower.health - 1);
        Assert.Null(tower.parts[0].GetComponent<Rigidbody>());
        tower.addDamage(1);
        Play.Do("frames 2");
        Assert.NotNull(tower.parts[0].GetComponent<Rigidbody>());
        Assert.DoesNotContain(Play.Show(), l => l.StartsWith("unit Ally_"));
        // Later hits find the tower down: it does not break again.
        tower.addDamage(1);
        Play.Do("frames 1");
        // Exactly one tower_break sound line is allowed, even after the extra hit.
        Assert.Single(Play.Show(), l => l == "sound tower_break");

        // A castle: hits on other objects are ignored; the gate chunk takes the keep (the last chunk) with it.

        Play.Battle(At(100004, 150, 0, 160), At(101, 146, 6, 160), At(101, 150, 10, 148), At(1, 150, 0, 40, true));
        Castle castle = Object.FindObjectOfType<Castle>();
        Castle.CastleChunk gate = castle.chunks[0], keep = castle.chunks[1];
        Assert.All(Object.FindObjectsOfType<MeleeAI>().Where(m => m.transform.position.y > 1), m => Assert.True(m.isOnPlatform));
        Assert.False(gate.parts[0].GetComponent<MeshRenderer>().enabled);
        Assert.NotNull(gate.combinedObject2);

        // Damage credited to the castle's own GameObject rather than a chunk part is expected to
        // be ignored. The gate is then left at 1 health.
        castle.addDamage(castle.gameObject, 1000);
        castle.addDamage(gate.parts[0], gate.health - 1);
        Play.Do("frames 1");
        Assert.Equal(1f, gate.health);
        Assert.Null(keep.parts[0].GetComponent<Rigidbody>());
        // With the gate still standing, both swordsmen remain and the keep has no Rigidbody.
        Assert.Equal(2, Play.Show().Count(l => l.StartsWith("unit Ally_Swordsman(Clone)")));

        // The last point arrives through a different gate part. It must break both the gate and
        // the keep, destroying their combined meshes and dropping every unit.
        castle.addDamage(gate.parts[1], 1);
        Play.Do("frames 1");
        Assert.True(gate.combinedObject2 == null && keep.combinedObject2 == null);
        Assert.All(gate.parts.Concat(keep.parts), p => Assert.NotNull(p.GetComponent<Rigidbody>()));
        Assert.False(Shown("Ally_Swordsman"));

        // A castle of one chunk: the gate is its own last chunk and falls once.
        Play.Battle(At(100004, 150, 0, 160), At(1, 150, 0, 40, true));
        castle = Object.FindObjectOfType<Castle>();
        // Cutting the chunk array down to the gate makes it the first and last chunk at once. 500
        // damage must still give its first part a Rigidbody.
        castle.chunks = new[] { castle.chunks[0] };
        castle.addDamage(castle.chunks[0].parts[0], 500);
        Assert.NotNull(castle.chunks[0].parts[0].GetComponent<Rigidbody>());
    }

    [Fact]
    public void AFireTrapBurnsWhoWalksInAndThoseAroundAndAHorseTrapHurtsTheHorse()
    {
        Play.Battle(At(100005, 150, 0, 140), At(1, 150, 0, 125), At(24, 152, 0, 141), At(101, 150, 0, 175, true),
            At(100006, 50, 0, 140), At(13, 50, 0, 115), At(101, 50, 0, 175, true));
        // The single red MeleeAI is the unit expected to walk into the fire trap.
        HealthComponent walker = Object.FindObjectsOfType<MeleeAI>().Single(m => m.GetComponent<Unit>().unitType == Unit.UnitType.Red).GetComponent<HealthComponent>();
        HealthComponent bystander = Object.FindObjectOfType<Empty_AI>().GetComponent<HealthComponent>();
        HealthComponent horse = Object.FindObjectOfType<Horse_AI>().GetComponent<HealthComponent>();

        Assert.True(RunUntil(() => Object.FindObjectOfType<FireTrap>() == null, 10), "nobody stepped on the fire trap");
        // The walker must be burned but alive, between 1 and 60 health. The bystander beside the
        // trap must lose less, ending between 60 and 99.
        Assert.InRange(walker.Health, 1f, 60f);
        Assert.InRange(bystander.Health, 60f, 99f);
        // The horse counts as hurt once its health drops below 200. The horse trap must still
        // exist afterwards, unlike the fire trap, which is gone.
        Assert.True(RunUntil(() => horse.Health < 200, 5), "the horse passed the trap");
        Assert.NotNull(Object.FindObjectOfType<HorseTrap>());
        // The blue guards placed beyond each trap must stay at full health.
        Assert.All(Object.FindObjectsOfType<MeleeAI>().Where(m => m.GetComponent<Unit>().unitType == Unit.UnitType.Blue),
            m => Assert.Equal(100f, m.GetComponent<HealthComponent>().Health));
    }

    // Targets around siege weapons, and the player's catapult.

    [Fact]
    public void ArchersKeepToTheCrewsOfTheNearSiegeWeaponsOverFartherEnemies()
    {
        // Four groups 60 apart, each a blue archer with a red mortar 10 away and three red archers about 25 away.
        // The battle shuffles its units, so some other group's unit comes first in the unit manager's list.
        Play.Battle(new[] { 60f, 120f, 180f, 240f }.SelectMany(x => new[] { At(106, x, 0, 150), At(21, x, 0, 140), At(6, x - 1, 0, 125), At(6, x, 0, 125), At(6, x + 1, 0, 125) }).ToArray());
        // Only the blue archers, placed at z 150, are checked.
        Distance_AI[] archers = Object.FindObjectsOfType<Distance_AI>().Where(a => a.transform.position.z > 145).ToArray();
        Assert.True(RunUntil(() => archers.All(a => a.target != null), 4));
        // Each archer's target must be the crew of the mortar in its own column, matched by exact
        // x.
        Assert.All(archers, a => Assert.Same(Object.FindObjectsOfType<Mortar_AI>().Single(m => m.transform.position.x == a.transform.position.x).getControlUnit(), a.target.gameObject));
    }

    [Fact]
    public void APlayersCatapultThrowsOneStoneForTwoQuickPresses()
    {
        Play.PlayerBattle(d => { d.gamemodeIndex = 1; d.weaponPrefabIndex = 2; }, (-2, 150, 150, 0), (-1, 150, 250, 0));
        Catapult_AI catapult = Object.FindObjectOfType<Catapult_AI>();
        // Waits until the catapult is loaded: its shootTimer is at or below zero and a projectile
        // exists.
        Assert.True(RunUntil(() => catapult.shootTimer <= 0 && Object.FindObjectOfType<CatapultProjectile>() != null, 12), "not loaded");
        // The second press comes while the arm still winds up.
        Assert.Empty(CombatTests.Exceptions(() => { Play.Do("tap " + Controls.attackKey); Play.Do("tap " + Controls.attackKey); Play.Do("frames 50"); }));
        // Two presses within 50 frames must raise no exception and leave exactly one active stone.
        Assert.Single(Object.FindObjectsOfType<CatapultProjectile>(), p => !p.deactivated);
    }
}

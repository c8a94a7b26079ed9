/*
 * Checks the EnemyDatabase asset and the troop dictionary built from it, after loading the main
 * menu. The red and blue lists must match in length and team, ids must fall into a unit range and
 * an object range, and an instantiated horseman must get its own parts while sharing asset
 * references with its prefab.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class AssetTests
{
    [Fact]
    public void DatabaseSplitsTheTeamsAndEveryIdIsUnique()
    {
        Play.Scene("MainMenu");
        EnemyDatabase db = Resources.Load<EnemyDatabase>("CustomAssets/EnemyDatabase");
        EnemyDatabase.EnemyDatabaseEnemy[] red = db.getRedUnits(), blue = db.getBlueUnits();
        Assert.NotEmpty(red);
        Assert.Equal(red.Length, blue.Length);
        Assert.All(red, e => Assert.Equal(Unit.UnitType.Red, e.prefab.GetComponent<Unit>().unitType));
        Assert.All(blue, e => Assert.Equal(Unit.UnitType.Blue, e.prefab.GetComponent<Unit>().unitType));
        // Units and objects share one id space; a repeated id would throw here.
        var troops = CustomBattleEditor.getTroopDictionary();
        // Ids below 10000 must be exactly the units of both lists, so 12 red and 12 blue give 24
        // such keys; at least one id of 100000 or more must also exist.
        Assert.True(troops.Keys.Where(id => id < 10000).Count() == red.Length + blue.Length && troops.Keys.Any(id => id >= 100000));
    }

    [Fact]
    public void InstantiatedUnitJoinsItsPartsAndStaysApartFromItsPrefab()
    {
        Play.Scene("MainMenu");
        GameObject prefab = CustomBattleEditor.getTroopDictionary()[13]; // the red horseman: its rider is spawned from a prefab at a seat inside it
        Horse_AI template = prefab.GetComponent<Horse_AI>();
        GameObject unit = Object.Instantiate(prefab);
        Horse_AI horse = unit.GetComponent<Horse_AI>();
        Assert.NotNull(unit.GetComponent<HealthComponent>());
        // Instantiate remaps references inside the copied hierarchy, so the clone's seat is a
        // child of the clone, not of the prefab.
        Assert.True(horse.riderSpawnPos.transform.IsChildOf(unit.transform));
        // A reference to an asset outside the hierarchy is kept as is, so both point at one rider
        // prefab.
        Assert.Same(template.riderPrefab, horse.riderPrefab);
        // FindObjectsOfType returns scene objects only, so the prefab's own component must not be
        // among them.
        Assert.Null(Object.FindObjectsOfType<Horse_AI>().FirstOrDefault(h => h == template));
    }
}

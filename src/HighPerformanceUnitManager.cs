/*
 * Central targeting loop for AI units. Two seconds of real time after StartWork, it gathers the
 * scene's Units into a list of UnitData entries, then runs slowUpdate forever. Each pass drops
 * destroyed units, refreshes teams and indices, and builds a full distance matrix. It then picks a
 * target or a point to walk to for each AI unit, and finally pushes those choices into the AI
 * components. Work is spread across frames with yields every few rows or units, so sources can be
 * destroyed mid-pass; empty catch blocks skip whatever fails. Team counts are written back only at
 * the end of a pass.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public sealed class HighPerformanceUnitManager : UnitManager
{
    /// <summary>
    /// Holds a unit's AI settings, read once when the list is built; afterwards the code here
    /// changes only type, index and the target job. controlUnit holds a separate entry built for a
    /// siege weapon's operator, distinct from any entry the operator gets in the list.
    /// </summary>
    public sealed class UnitData
    {
        public Unit source;
        public Unit.UnitType type;
        public UnitData controlUnit;
        public float minAttackDistance;       
        public float maxAttackDistance;
        public float followDistance;
        public bool followPlayer;
        public bool moveSlowlyTowardsFarTargets;
        public bool siegeWeapon;
        public bool rangedWeapon;
        public bool meleeWeapon;
        public bool isOnPlatform;
        public int index;
        public bool player;
        public UnitJob target;
        public UnitData(Unit source, Unit.UnitType type, UnitData controlUnit, float minAttackDistance, float maxAttackDistance, float followDistance, bool followPlayer, bool moveSlowlyTowardsFarTargets, bool siegeWeapon, bool rangedWeapon, bool meleeWeapon, bool isOnPlatform)
        {
            this.source = source;
            this.type = type;
            this.controlUnit = controlUnit;
            this.minAttackDistance = minAttackDistance;
            this.maxAttackDistance = maxAttackDistance;
            this.followDistance = followDistance;
            this.followPlayer = followPlayer;
            this.moveSlowlyTowardsFarTargets = moveSlowlyTowardsFarTargets;
            this.siegeWeapon = siegeWeapon;
            this.rangedWeapon = rangedWeapon;
            this.meleeWeapon = meleeWeapon;
            this.isOnPlatform = isOnPlatform;
        }

        public UnitData()
        {
        }
    }

    List<UnitData> units;
    public override void StartWork()
    {
        // The wait uses unscaled time, so the delay passes even while Time.timeScale is zero.
        InvokeRealtime("internal_StartWork", 2f);
    }

    private void internal_StartWork()
    {
        buildUnitList();
        StartCoroutine(slowUpdate());
    }

    private void buildUnitList()
    {
        units = new List<UnitData>();
        Unit[] addedUnits = FindObjectsOfType<Unit>();
        for(int n = 0; n < addedUnits.Length; n++)
        {
            if(addedUnits[n].GetComponent<Empty_AI>() != null)
            {
                continue;
            }
            bool siegeWeapon = false;
            Unit control = null;
            UnitData siegeWeaponController = null;
            if (addedUnits[n].GetComponent<ISiegeWeapon>() != null)
            {
                siegeWeapon = true;
                if (addedUnits[n].GetComponent<ISiegeWeapon>().getControlUnit() != null)
                {
                    control = addedUnits[n].GetComponent<ISiegeWeapon>().getControlUnit().GetComponent<Unit>();
                    // The operator entry copies the weapon's team and isOnPlatform, with zero
                    // distances. It is only ever used as a chosen target, so those fields are all
                    // it needs.
                    siegeWeaponController = new UnitData(control, addedUnits[n].unitType, null, 0, 0, 0, false, false, false, false, false, addedUnits[n].GetComponent<AI>().isOnPlatform);
                }
            }

            AI ai = addedUnits[n].GetComponent<AI>();
            // A unit without AI is kept only if it has a CharacterMovementController. It is marked
            // player and never gets a target picked, but it still counts in team totals and can be
            // chosen as a target.
            if(ai == null)
            {
                // If not siege weapon, discard
                if(addedUnits[n].GetComponent<CharacterMovementController>() == null)
                {
                    continue;
                }
                units.Add(new UnitData(addedUnits[n],
                addedUnits[n].unitType,
                siegeWeaponController,
                0,
                0,
                0,
                false,
                false,
                false,
                false,
                false,
                false
                ));
                units[units.Count - 1].index = units.Count - 1;
                units[units.Count - 1].target = new UnitJob();
                units[units.Count - 1].player = true;
            }
            else
            {
                units.Add(new UnitData(addedUnits[n],
                addedUnits[n].unitType,
                siegeWeaponController,
                ai.minAttackDistance,
                ai.attackDistance,
                ai.followDistance,
                ai.followPlayer,
                ai.moveSlowlyTowardsFarTargets,
                siegeWeapon,
                addedUnits[n].GetComponent<Distance_AI>() != null,
                addedUnits[n].GetComponent<MeleeAI>() != null,
                ai.isOnPlatform
                ));
                units[units.Count - 1].index = units.Count - 1;
                units[units.Count - 1].target = new UnitJob();
            }
        }
    }

    public override IEnumerator slowUpdate()
    {
        float[,] distanceMap = new float[units.Count, units.Count];
        while (true)
        {
            // The loop walks backwards so that RemoveAt does not skip the entry that slides into
            // the freed slot.
            for (var i = units.Count - 1; i >= 0; i--)
            {
                if (units[i].source == null)
                {
                    units.RemoveAt(i);
                    continue;
                }
                units[i].type = units[i].source.unitType;                // Dirty, but cheap fix for if any additional units, for some reason, spawn and are assigned the wrong team
            }
            for (var i = 0; i < units.Count; i++)
            {
                // Indices are reassigned after removals because every later lookup into
                // distanceMap uses them.
                units[i].index = i;
                // An operator reads the distance row of the weapon it stands on.
                if (units[i].controlUnit != null) units[i].controlUnit.index = i;
            }

            // The map is rebuilt each pass at the new size. n units cost n × n distance reads, so
            // 40 units give 1600, and a frame is yielded after rows 0, 4, 8 and so on.
            distanceMap = new float[units.Count, units.Count];
            // fill distance map
            for (var n = 0; n < units.Count; n++)
            {
                for (var m = 0; m < units.Count; m++)
                {
                    try
                    {
                        // If a read throws, the cell stays 0, which never passes the later
                        // greater-than-minAttackDistance test while that minimum is zero or more.
                        distanceMap[n, m] = Vector3.Distance(units[n].source.transform.position, units[m].source.transform.position);
                    }
                    catch { }
                }
                if (n % 4 == 0)
                    yield return null;
            }
            yield return null;

            // Counts go into locals and are published only at the end of the pass, so readers
            // never see a half-finished count. Any type other than Blue counts as red.
            int blueUnitsAmount = 0;
            int redUnitsAmount = 0;
            for (var n = 0; n < units.Count; n++)
            {
                UnitData selectedUnit = null;

                try
                {
                    if (units[n].source.GetComponent<Distance_AI>() != null)          // animals don't count
                    {
                        if (units[n].source.GetComponent<Distance_AI>().animal == null)
                        {
                            if (units[n].type == Unit.UnitType.Blue)
                            {
                                blueUnitsAmount++;
                            }
                            else
                            {
                                redUnitsAmount++;
                            }
                        }
                    }
                    else
                    {
                        if (units[n].type == Unit.UnitType.Blue)
                        {
                            blueUnitsAmount++;
                        }
                        else
                        {
                            redUnitsAmount++;
                        }
                    }
                }
                catch { }

                // Player entries are counted above but never choose a target.
                if (units[n].player)
                {
                    continue;
                }

                for (var m = 0; m < units.Count; m++)
                {
                    try
                    {
                        // Only enemies beyond the minimum attack distance and within follow
                        // distance can be chosen.
                        // A siege weapon without operator is passed over.
                        if (units[n].type != units[m].type && distanceMap[n,m] < units[n].followDistance && distanceMap[n, m] > units[n].minAttackDistance && !(units[m].siegeWeapon && units[m].controlUnit == null))
                        {
                            // Example with followDistance 30 and minAttackDistance 2: enemy A is
                            // on a platform at 10, and enemy B is off one at 20. If A is seen
                            // first, B replaces it through the platform clause. If B is seen
                            // first, A does not replace it, because A is on a platform and B is
                            // not.
                            if (selectedUnit != null)
                            {
                                // A unit on a platform gives way to any enemy off a platform, even
                                // one that is farther away, and never takes the place of one.
                                if ((distanceMap[n, m] < distanceMap[n, selectedUnit.index] && (selectedUnit.isOnPlatform || !units[m].isOnPlatform)) || (selectedUnit.isOnPlatform && !units[m].isOnPlatform))        // Choose the closer one or one that is not on platform only if the closer one is on platform
                                {
                                    selectedUnit = units[m];
                                }
                            }
                            else
                            {
                                selectedUnit = units[m];
                            }
                            // When the chosen enemy is a siege weapon, the choice is swapped for
                            // its operator.
                            if (selectedUnit.siegeWeapon)
                            {
                                // The operator entry carries the weapon's index, so later distance
                                // comparisons still measure to the weapon. Its siegeWeapon flag is
                                // false, so the swap happens only once.
                                selectedUnit = selectedUnit.controlUnit;
                            }
                        }
                    }
                    catch { }
                }

                if (selectedUnit != null)
                {
                    // The job is overwritten only when something is chosen. Otherwise the previous
                    // pass's job stays, unless the slow-approach branch below replaces it.
                    units[n].target.source = units[n].source;
                    units[n].target.target = selectedUnit.source;
                    units[n].target.moveToPoint = false;
                    // Yields at every thirtieth unit to spread the selection over frames.
                    if (n % 30 == 0)
                        yield return null;
                }
                else
                {
                    if (units[n].moveSlowlyTowardsFarTargets)
                    {
                        try
                        {
                            // Falls back to the nearest enemy at any distance, even beyond
                            // followDistance. With no enemies the [0] index throws, the catch
                            // leaves selectedUnit null, and the job is left as it was.
                            var enemiesByDistance = units.Where<UnitData>(u => u.type != units[n].type)
                            .Where<UnitData>(u => u.source != null)
                            .OrderBy((item) =>
                            {
                                return (distanceMap[n, item.index]);
                            })                            //order by distance
                            .ToArray();
                            selectedUnit = enemiesByDistance[0];
                            // An enemy nearer than minAttackDistance is not walked to, and the
                            // unit gets no point job in that case.
                            if (distanceMap[n, selectedUnit.index] < units[n].minAttackDistance)
                            {
                                selectedUnit = null;
                            }
                        }
                        catch { }
                        if (selectedUnit != null)
                        {
                            try
                            {
                                units[n].target.source = units[n].source;
                                units[n].target.target = null;
                                units[n].target.moveToPoint = true;
                                // Only the enemy's current position is stored, so the unit heads
                                // to where that enemy stood during this pass until the next pass
                                // updates the point.
                                units[n].target.pointPos = selectedUnit.source.transform.position;
                            }
                            catch { }
                        }
                    }
                    if (n % 30 == 0)
                        yield return null;
                }
            }
            yield return null;

            // Jobs are applied in a separate loop after a yielded frame, so every choice in a pass
            // is made before any AI is told.
            for (var n = 0; n < units.Count; n++)
            {
                try
                {
                    if (!units[n].target.moveToPoint)
                    {
                        if (units[n].target.target != null)
                        {
                            // Units with followPlayer are steered with moveToTarget and told to
                            // stop when they have no target. Others only get their target field
                            // set, and nothing is called for them when there is no target.
                            if (units[n].target.source.GetComponent<AI>().followPlayer)
                            {
                                units[n].target.source.GetComponent<AI>().moveToTarget(units[n].target.target);
                            }
                            else
                            {
                                units[n].target.source.GetComponent<AI>().target = units[n].target.target;
                            }
                        }
                        else
                        {
                            if (units[n].target.source.GetComponent<AI>().followPlayer)
                            {
                                units[n].target.source.GetComponent<AI>().stopMoving();
                            }
                        }
                    }
                    else
                    {
                        // A point job calls moveToPoint whatever the followPlayer setting is.
                        units[n].target.source.GetComponent<AI>().moveToPoint(units[n].target.pointPos);
                    }
                }
                catch { }
            }
            this.blueUnitsAmount = blueUnitsAmount;
            this.redUnitsAmount = redUnitsAmount;
            yield return null;
        }
    }

    private void InvokeRealtime(string methodName, float time)
    {
        StartCoroutine(internal_InvokeRealtime(methodName, time));
    }

    private IEnumerator internal_InvokeRealtime(string methodName, float time)
    {
        float t = 0;
        while (t < time)
        {
            t += Time.unscaledDeltaTime;
            yield return null;
        }
        // SendMessage calls the named method on every MonoBehaviour of this GameObject, which is
        // how the private internal_StartWork is reached.
        SendMessage(methodName);
    }
}

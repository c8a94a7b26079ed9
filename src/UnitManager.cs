/*
 * Drives unit targeting from one coroutine loop. Each pass takes a fresh snapshot of every Unit
 * and counts the blue and red units that have no Empty_AI. For each unit it picks the nearest
 * enemy inside its AI's follow range but beyond its minimum attack distance. If no enemy qualifies
 * and the AI has moveSlowlyTowardsFarTargets set, the nearest enemy beyond the minimum at any
 * range becomes a point to move to. Jobs are collected first and applied after the scan, then the
 * team counts are published. Yields spread each pass over many frames.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UnitManager : MonoBehaviour
{
	[HideInInspector]
	public Unit[] units;
	public bool autoStart;
	[HideInInspector]
	public int blueUnitsAmount = 1;
	[HideInInspector]
	public int redUnitsAmount = 1;
	public sealed class UnitJob
	{
		public Unit source;
		public Unit target;
		public bool moveToPoint;
		public Vector3 pointPos;

		public UnitJob(Unit source, bool moveToPoint, Vector3 pointPos)
		{
			this.source = source;
			this.moveToPoint = moveToPoint;
			this.pointPos = pointPos;
		}

		public UnitJob(Unit source, Unit target)
		{
			this.source = source;
			this.target = target;
			this.moveToPoint = false;
		}

		public UnitJob()
		{
		}
	}

	// Use this for initialization
	public void Awake()
	{
		// Until the first pass publishes real counts, both teams read as 1.
		blueUnitsAmount = 1;
		redUnitsAmount = 1;
		if (autoStart)
		{
			StartWork();
		}
	}

	public virtual void StartWork()
	{
		// Each call starts another independent loop, so calling it a second time, or calling it
		// with autoStart set, runs two scans in parallel.
		StartCoroutine(slowUpdate());
	}

	public virtual IEnumerator slowUpdate()
	{
		while(true)
		{
			units = FindObjectsOfType<Unit>();
			int blue = 0;
			int red = 0;
			// After this yield, units destroyed in the meantime remain in the array; touching them
			// throws, and the surrounding try blocks swallow that.
			yield return null;
			List<UnitJob> targetList = new List<UnitJob>();
			for (int i = 0; i < units.Length; i++)
			{
				Unit selected = null;
				try
				{
					// Units with Empty_AI are left out of the counts but can still pick targets
					// and be picked.
					if (units[i].GetComponent<Empty_AI>() == null)
					{
					#region calculating units
						if (units[i].unitType == Unit.UnitType.Blue)
						{
							blue++;
						}
						else
						{
							red++;
						}
					}
					#endregion
				}
				catch
				{
				}
				// Any exception for a pair, such as a unit with no AI, skips just that pair.
				for (int j = 0; j<units.Length; j++)
				{
					try
					{
						#region calculating target
                        // Distance_AI have to be handled special! (attackDistance>followDistance)
						if (units[i].unitType != units[j].unitType 
							&& Vector3.Distance(units[i].transform.position, units[j].transform.position) < units[i].GetComponent<AI>().followDistance 
							&& Vector3.Distance(units[i].transform.position, units[j].transform.position) > units[i].GetComponent<AI>().minAttackDistance
							){
							if (selected != null)
							{
								// Later distance checks use selected's position, which after a
								// redirect belongs to the control unit rather than the siege
								// weapon.
								if (Vector3.Distance(units[i].transform.position, units[j].transform.position) < Vector3.Distance(units[i].transform.position, selected.transform.position))
								{
									selected = units[j];
									// A siege weapon is replaced by its controlUnit. If several of
									// these components are present, the last match wins, with
									// Cannon_AI checked last.
									if (units[j].GetComponent<Catapult_AI>() != null)
									{
										selected = units[j].GetComponent<Catapult_AI>().controlUnit;
									}
									if (units[j].GetComponent<Ballista_AI>() != null)
									{
										selected = units[j].GetComponent<Ballista_AI>().controlUnit;
									}
									if (units[j].GetComponent<Hwacha_AI>() != null)
									{
										selected = units[j].GetComponent<Hwacha_AI>().controlUnit;
									}
									if (units[j].GetComponent<Mortar_AI>() != null)
									{
										selected = units[j].GetComponent<Mortar_AI>().controlUnit;
									}
									if (units[j].GetComponent<Cannon_AI>() != null)
									{
										selected = units[j].GetComponent<Cannon_AI>().controlUnit;
									}
								}
								else if (units[i].GetComponent<MeleeAI>() != null && selected.GetComponent<AI>().isOnPlatform && !(units[j].GetComponent<AI>().isOnPlatform))
								{
									selected = units[j];
									if (units[j].GetComponent<Catapult_AI>() != null)
									{
										selected = units[j].GetComponent<Catapult_AI>().controlUnit;
									}
									if (units[j].GetComponent<Ballista_AI>() != null)
									{
										selected = units[j].GetComponent<Ballista_AI>().controlUnit;
									}
									if (units[j].GetComponent<Hwacha_AI>() != null)
									{
										selected = units[j].GetComponent<Hwacha_AI>().controlUnit;
									}
									if (units[j].GetComponent<Mortar_AI>() != null)
									{
										selected = units[j].GetComponent<Mortar_AI>().controlUnit;
									}
									if (units[j].GetComponent<Cannon_AI>() != null)
									{
										selected = units[j].GetComponent<Cannon_AI>().controlUnit;
									}
								}
							}
							else
							{
                                selected = units[j];
								if (units[j].GetComponent<Catapult_AI>() != null)
								{
									selected = units[j].GetComponent<Catapult_AI>().controlUnit;
								}
								if (units[j].GetComponent<Ballista_AI>() != null)
								{
									selected = units[j].GetComponent<Ballista_AI>().controlUnit;
								}
								if (units[j].GetComponent<Hwacha_AI>() != null)
								{
									selected = units[j].GetComponent<Hwacha_AI>().controlUnit;
								}
								if (units[j].GetComponent<Mortar_AI>() != null)
								{
									selected = units[j].GetComponent<Mortar_AI>().controlUnit;
								}
								if (units[j].GetComponent<Cannon_AI>() != null)
								{
									selected = units[j].GetComponent<Cannon_AI>().controlUnit;
								}
							}
						}
						#endregion
					}
					catch
					{
						continue;
					}
				}
				#region add to worklist
				if (selected != null)
				{
					targetList.Add(new UnitJob(units[i], selected));
					// One frame is yielded for each unit that found a target, so a large army
					// takes many frames per pass.
					yield return null;
				}
				else
                {
                    
					bool furtherIterate = false;
					try
					{
						furtherIterate = units[i].GetComponent<AI>().moveSlowlyTowardsFarTargets;
					}
					catch
					{
					}
					if(selected == null) //das bedeutet, noch kein Gegner wurde gefunden, doch die Einheit will endgültig zu einem Ziel
					{
						for(int j = 0; j< units.Length;j++)
						{
							try
							{
							#region calculating target
                                // Distance_AI have to be handled special! (attackDistance>followDistance)

								if (units[i].unitType != units[j].unitType && units[i].GetComponent<AI>().moveSlowlyTowardsFarTargets && Vector3.Distance(units[i].transform.position, units[j].transform.position) > units[i].GetComponent<AI>().minAttackDistance)

								{
									if (selected != null)
									{
										if (Vector3.Distance(units[i].transform.position, units[j].transform.position) < Vector3.Distance(units[i].transform.position, selected.transform.position))
										{
											selected = units[j];
											if (units[j].GetComponent<Catapult_AI>() != null)
											{
												selected = units[j].GetComponent<Catapult_AI>().controlUnit;
											}
											if (units[j].GetComponent<Ballista_AI>() != null)
											{
												selected = units[j].GetComponent<Ballista_AI>().controlUnit;
											}
											if (units[j].GetComponent<Hwacha_AI>() != null)
											{
												selected = units[j].GetComponent<Hwacha_AI>().controlUnit;
											}
											if (units[j].GetComponent<Mortar_AI>() != null)
											{
												selected = units[j].GetComponent<Mortar_AI>().controlUnit;
											}
											if (units[j].GetComponent<Cannon_AI>() != null)
											{
												selected = units[j].GetComponent<Cannon_AI>().controlUnit;
											}
										}
									}
									else
									{										
										selected = units[j];
										if (units[j].GetComponent<Catapult_AI>() != null)
										{
											selected = units[j].GetComponent<Catapult_AI>().controlUnit;
										}
										if (units[j].GetComponent<Ballista_AI>() != null)
										{
											selected = units[j].GetComponent<Ballista_AI>().controlUnit;
										}
										if (units[j].GetComponent<Hwacha_AI>() != null)
										{
											selected = units[j].GetComponent<Hwacha_AI>().controlUnit;
										}
										if (units[j].GetComponent<Mortar_AI>() != null)
										{
											selected = units[j].GetComponent<Mortar_AI>().controlUnit;
										}
										if (units[j].GetComponent<Cannon_AI>() != null)
										{
											selected = units[j].GetComponent<Cannon_AI>().controlUnit;
										}
									}
								}
								#endregion
							}
							catch
							{
								continue;
							}
						}						
						
						#region add to worklist
						if (selected != null)
						{
							try
							{
								// The point is the target's position at scan time; it is not
								// updated if the target moves before the job is applied.
								targetList.Add(new UnitJob(units[i], true, selected.transform.position));
							}
							catch
							{
								continue;
							}
						}
						#endregion
					}
				}
				#endregion
			}
			#region add to worklist
			// Jobs are applied only after every unit has been scanned.
			for(int i = 0;i<targetList.Count;i++)
			{
				try
				{
					if (!targetList[i].moveToPoint)
					{
						// A target destroyed during the frames yielded since its job was queued
						// compares equal to null here.
						if (targetList[i].target != null)
						{
							// Units with followPlayer set are sent moving toward the target; the
							// others only get their target field set.
							if (targetList[i].source.GetComponent<AI>().followPlayer)
							{
							targetList[i].source.GetComponent<AI>().moveToTarget(targetList[i].target);
							}
							else
							{
								targetList[i].source.GetComponent<AI>().target = targetList[i].target;
							}
						}
						else
						{
							if (targetList[i].source.GetComponent<AI>().followPlayer)
							{
								targetList[i].source.GetComponent<AI>().stopMoving();
							}
						}
					}
					else
					{
						targetList[i].source.GetComponent<AI>().moveToPoint(targetList[i].pointPos);
					}
				}
				catch
				{
					continue;
				}
			}
			#endregion
			#region activate points based on attack state of the units
			// Counts are published once per pass, so readers see the previous pass's values while
			// a scan is running.
			blueUnitsAmount = blue;
			redUnitsAmount = red;
			#endregion
			yield return null;
		}
	}
}

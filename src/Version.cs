/*
 * Holds fixed build metadata as static members: a release timestamp, label strings for each build
 * kind, a numeric index and the selected BuildType.
 */
using UnityEngine;
using System;

public static class Version
{
	public static readonly DateTime releaseDate = new DateTime(2016, 12, 6, 15, 0, 0);

	public const string developmentVersion = "Development Version";
	public const string betaVersion = "Beta Update 3";
	public const string unlockedVersion = "Full Release Update 2";
	public const int versionIndex = 2;

	public const BuildType buildType = BuildType.Unlocked;
	public const bool payedBeta = false;

	public enum BuildType
	{
		Development, //Development Version
		Beta,
		Unlocked
	}
}

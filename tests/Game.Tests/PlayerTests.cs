/*
 * Drives the player through Play's command lines in mode 1 battles and checks the controller and
 * HUD. It covers walking, sprinting and turning, the view key, swung, thrown and ranged weapons
 * with their pickup prompts, a horse and a manned mortar. Each test loads a fresh scene, so Me and
 * Hud look their objects up again on every use. Distances and angles are checked as frames x 0.02
 * s x a speed. A held key adds one frame for the press, while an axis set by command adds none.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Job 21: the player in a runtime battle (CharacterMovementController and the HUD), driven by keys and the mouse.</summary>
public class PlayerTests
{
    // Equipment indices of EquipmentPanel's sorted weapon list (None, siege, ranged, melee) and of the shields.
    const int Mortar = 4, Crossbow = 7, HandCannon = 8, Sword = 9, Shield1 = 0;
    // Unit ids of the database.
    const int Player = -2, Target = -1, RedArcher = 6, RedIdle = 24, AllyMortar = 121;

    /// <summary>
    /// Null when no controller exists in the current scene.
    /// </summary>
    static CharacterMovementController Me { get { return Object.FindObjectOfType<CharacterMovementController>(); } }

    static HUD Hud { get { return Object.FindObjectOfType<HUD>(); } }

    /// <summary>
    /// Any output line fails the test. The Start loops read output from a click as the button not
    /// being taken yet.
    /// </summary>
    static void Do(params string[] lines)
    {
        foreach (string line in lines) Assert.Empty(Play.Do(line));
    }

    /// <summary>Starts a battle as Play.PlayerBattle does, with the camera pose CameraSettings' restore button saves.</summary>
    static void BattleWithSavedCameraPose(System.Action<CustomBattleData> setup, params (int id, float x, float z, float yaw)[] objects)
    {
        // The camera keys are written after the load, because Play.Scene gives each load a fresh
        // PlayerPrefs file, and before Start is clicked. The view key check later expects the
        // camera to come back to exactly this pose.
        Play.LoadPlayerBattle(setup, objects);
        Vector3 p = CameraSettings.defaultCameraPosition, r = CameraSettings.defaultCameraRotation;
        PlayerPrefs.SetFloat("cameraPosX", p.x); PlayerPrefs.SetFloat("cameraPosY", p.y); PlayerPrefs.SetFloat("cameraPosZ", p.z);
        PlayerPrefs.SetFloat("cameraRotX", r.x); PlayerPrefs.SetFloat("cameraRotY", r.y); PlayerPrefs.SetFloat("cameraRotZ", r.z);
        // Clicks Start up to 50 times, ten frames apart, until the click prints nothing.
        for (int i = 0; i < 50 && Play.Do("click StartButton").Length > 0; i++) Do("frames 10");
    }

    /// <summary>
    /// Null once the named unit is gone, which is how the tests see that an enemy has died.
    /// </summary>
    static string Unit(string name) { return Play.Show().FirstOrDefault(l => l.StartsWith("unit " + name)); }

    [Fact]
    public void WalkingSprintingAndTurningMoveThePlayerByItsOwnSpeedAndTheViewKeyUsesTheSavedCameraPose()
    {
        // Reach the target far away, so the battle runs on; helmet and leg plates are three Armor pieces.
        BattleWithSavedCameraPose(d => { d.gamemodeIndex = 1; d.useHelmet = true; d.useLegPlate = true; }, (Player, 150, 150, 0), (Target, 150, 250, 0));
        CharacterMovementController me = Me;
        // The walk speed that results from the armor set above; the movement checks below scale by
        // it.
        Assert.Equal(4.7f, me.speed, 3);
        Assert.StartsWith("unit Character(Clone) player (150.0, ", Unit("Character"));

        // The model faces local -X: W walks there, one frame to press and 50 held.
        Do("key W down", "frames 50", "key W up");
        // Worked through: 51 x 0.02 x 4.7 = 4.794, so x goes from 150 to about 145.21, which the
        // unit line shows as 145.2.
        Assert.Equal(150 - 51 * 0.02f * 4.7f, me.transform.position.x, 2);
        Assert.StartsWith("unit Character(Clone) player (145.2, ", Unit("Character"));
        Do("key " + Controls.sprintKey + " down", "key W down", "frames 50", "key W up", "key " + Controls.sprintKey + " up");
        // Sprinting adds sprintSpeed for another 51 frames, a further 1.02 x (4.7 + sprintSpeed)
        // along -X.
        Assert.Equal(150 - 51 * 0.02f * 4.7f - 51 * 0.02f * (4.7f + me.sprintSpeed), me.transform.position.x, 2);
        float x = me.transform.position.x;
        Do("axis Horizontal 1", "frames 50", "axis Horizontal 0");
        // 50 x 0.02 x 4.7 = 4.7 along +Z with x unchanged, so strafing runs side-on to the walk.
        Assert.Equal(150 + 50 * 0.02f * 4.7f, me.transform.position.z, 2);
        Assert.Equal(x, me.transform.position.x, 3);

        // Standing, the mouse turns the player at half its mouse speed.
        Do("axis Mouse X 1", "frames 50", "axis Mouse X 0");
        // The yaw started at 0, so eulerAngles.y equals the angle turned.
        Assert.Equal(50 * 0.02f * me.mouseSpeed * 0.5f, me.transform.eulerAngles.y, 1);

        Do("tap " + Controls.changeViewKey);
        Assert.True(me.isFirstPerson);
        Assert.Equal("Head_end", Camera.main.transform.parent.name);
        Do("tap " + Controls.changeViewKey);
        // Switching back reparents the camera to the player and restores the saved pose, within
        // 0.001 units and 0.01 degrees.
        Assert.Same(me.transform, Camera.main.transform.parent);
        Assert.True(Vector3.Distance(CameraSettings.defaultCameraPosition, Camera.main.transform.localPosition) < 0.001f);
        Assert.True(Quaternion.Angle(Quaternion.Euler(CameraSettings.defaultCameraRotation), Camera.main.transform.localRotation) < 0.01f);
    }

    [Fact]
    public void ASwingHurtsTheEnemyInFrontAndAThrownWeaponLandsToBePickedUpAgain()
    {
        // The idle enemy stands 1.5 units along -X, straight in front of the player.
        BattleWithSavedCameraPose(d => { d.gamemodeIndex = 1; d.weaponPrefabIndex = Sword; }, (Player, 150, 150, 0), (Target, 150, 250, 0), (RedIdle, 148.5f, 150, 0));
        GameObject sword = Me.currentWeapon;
        Do("tap " + Controls.attackKey, "frames 30");
        Assert.Equal("unit Enemy_Idle(Clone) red (148.5, 0.0, 150.0) health 75", Unit("Enemy_Idle"));

        // Turned away from the enemy, an aimed throw flies along the camera, down and blade first, and
        // lands on the ground.
        Do("axis Mouse X 1", "frames 180", "axis Mouse X 0", "frames 25");
        // Holding the aim key while attacking throws the sword instead of swinging it; 60 frames
        // let it land.
        Do("key " + Controls.aimKey + " down", "tap " + Controls.attackKey, "frames 60", "key " + Controls.aimKey + " up");
        Assert.Null(Me.currentWeapon);
        Assert.Null(sword.transform.parent);
        Assert.True(sword.GetComponent<Weapon>().deactivated);
        // It lies low, more than two units along +Z from the player's start.
        Assert.True(sword.transform.position.y < 0.2f && sword.transform.position.z > 152);
        Assert.DoesNotContain(Play.Show(), l => l.StartsWith("text PickUpText"));
        // W walks the turned player toward where the sword landed, and 15 more frames let the
        // prompt appear.
        Do("key W down", "frames 40", "key W up", "frames 15");
        Assert.Contains("text PickUpText: Press " + Controls.pickupWeaponKey + " to pick up Sword", Play.Show());
        Do("tap " + Controls.pickupWeaponKey);
        // Picked up, the sword returns to the right hand as the current weapon, and the prompt
        // clears within five frames.
        Assert.Equal("RightHand_end", sword.transform.parent.name);
        Assert.Same(sword, Me.currentWeapon);
        Do("frames 5");
        Assert.DoesNotContain(Play.Show(), l => l.StartsWith("text PickUpText"));
    }

    [Fact]
    public void AWeaponTakenFromTheGroundGoesToTheRightHandAndABowShootsButLeavesNoHandForTheShield()
    {
        // The archer stands 1.5 units in front, facing the player; the idle enemy waits farther
        // off for the bow.
        Play.PlayerBattle(d => { d.gamemodeIndex = 1; d.weaponPrefabIndex = Sword; d.shieldPrefabIndex = Shield1; },
            (Player, 150, 150, 0), (Target, 150, 250, 0), (RedArcher, 148.5f, 150, 180), (RedIdle, 135, 152.4f, 0));
        GameObject sword = Me.currentWeapon;
        Shield shield = Me.selectedShield;
        // Four swings, 55 frames apart, kill the archer, whose bow is then offered.
        for (int i = 0; i < 4; i++) Do("tap " + Controls.attackKey, "frames 55");
        Assert.Null(Unit("Enemy_Archer"));
        Assert.Contains("text PickUpText: Press " + Controls.pickupWeaponKey + " to pick up Bow", Play.Show());

        // Taking the bow unparents both the sword and the shield and clears selectedShield.
        Do("tap " + Controls.pickupWeaponKey);
        GameObject bow = Me.currentWeapon;
        Assert.Equal("Bow", bow.name);
        Assert.Equal("RightHand_end", bow.transform.parent.name);
        Assert.Equal(CharacterMovementController.WeaponBehaviour.Bow, Me.weaponBehaviour);
        Assert.Null(sword.transform.parent);
        Assert.Null(shield.transform.parent);
        Assert.Null(Me.selectedShield);
        // The dropped sword is offered but the shield is not, since the bow leaves no hand for it.
        Do("frames 60");
        Assert.Contains("text PickUpText: Press " + Controls.pickupWeaponKey + " to pick up Sword", Play.Show());
        Assert.DoesNotContain(Play.Show(), l => l.StartsWith("text PickUpShieldText"));

        // A step to the right clears the archer's body from the line of fire (the bow is in the right hand).
        Do("axis Horizontal 1", "frames 21", "axis Horizontal 0");
        // The reload bar shows after the shot, and 30 more frames let the shot reach the idle
        // enemy.
        Do("tap " + Controls.attackKey, "frames 30");
        Assert.True(Hud.reloadBackground.activeSelf);
        Do("frames 30");
        Assert.Null(Unit("Enemy_Idle"));

        // Dropped, the bow leaves the hand free: the shield is offered and taken into the left hand.
        Do("axis Horizontal -1", "frames 21", "axis Horizontal 0");
        // Stepping left undoes the side step; the drop key then releases the bow, and the
        // behaviour reads Melee again.
        Do("frames 80", "tap " + Controls.dropKey, "frames 60");
        Assert.Equal(CharacterMovementController.WeaponBehaviour.Melee, Me.weaponBehaviour);
        Assert.Contains("text PickUpShieldText: Press " + Controls.pickupShieldKey + " to pick up Shield1", Play.Show());
        Do("tap " + Controls.pickupShieldKey);
        // The same shield returns to the left hand and is selected again.
        Assert.Equal("LeftHand_end", shield.transform.parent.name);
        Assert.Same(shield, Me.selectedShield);
    }

    [Fact]
    public void TheAnimalKeyDismountsAndMountsAHorseThatWASDRidesAndTheHudNamesIt()
    {
        // With the horse set, the player starts mounted, so the notice offers leaving it.
        Play.PlayerBattle(d => { d.gamemodeIndex = 1; d.useHorse = true; }, (Player, 150, 150, 0), (Target, 150, 250, 0));
        Horse_AI horse = Object.FindObjectOfType<Horse_AI>();
        Assert.Contains("text AnimalNoticeText: Press " + Controls.animalKey + " to leave Horse", Play.Show());
        Assert.StartsWith("unit Horse(Clone) blue (150.0, ", Unit("Horse"));
        Assert.EndsWith(" health 200", Unit("Horse"));
        Do("key W down", "frames 50", "key W up");
        // Riding, W moves the horse 51 frames at its movementSpeed along -X, and the player sits
        // exactly at the rider spawn point.
        Assert.Equal(150 - 51 * 0.02f * horse.movementSpeed, horse.transform.position.x, 1);
        Assert.Equal(horse.riderSpawnPos.transform.position, Me.transform.position);

        // The animal key dismounts; ten frames later the horse has no rider and the notice offers
        // using it.
        Do("tap " + Controls.animalKey, "frames 10");
        Assert.Null(horse.rider);
        Assert.Contains("text AnimalNoticeText: Press " + Controls.animalKey + " to use Horse", Play.Show());
        // On foot, W walks the player and leaves the horse standing.
        Vector3 horseAt = horse.transform.position, at = Me.transform.position;
        Do("key W down", "frames 20", "key W up");
        Assert.Equal(horseAt, horse.transform.position);
        // 20 held frames plus the press frame: 21 x 0.02 x speed, while the horse does not move.
        Assert.Equal(21 * 0.02f * Me.speed, Vector3.Distance(at, Me.transform.position), 2);
        // Remounting links both ways again: the horse's rider and the player's Animal.
        Do("tap " + Controls.animalKey);
        Assert.Same(Me.gameObject, horse.rider);
        Assert.Same(horse.gameObject, Me.Animal);
        Assert.Contains("text AnimalNoticeText: Press " + Controls.animalKey + " to leave Horse", Play.Show());
    }

    [Fact]
    public void AMannedMortarAimsByTheRangeKeysFiresOnTheAttackKeyAndTheSiegeKeyLeavesAndMansIt()
    {
        // With the mortar chosen, the player starts manning it; the idle enemy stands 30 units
        // along -X.
        Play.PlayerBattle(d => { d.gamemodeIndex = 1; d.weaponPrefabIndex = Mortar; }, (Player, 150, 150, 0), (Target, 150, 250, 0), (RedIdle, 120, 150, 0));
        Mortar_AI mortar = Object.FindObjectOfType<Mortar_AI>();
        Assert.True(Me.useSiegeWeapon);
        Assert.Contains("text SiegeNoticeText: Press " + Controls.siegeWeaponKey + " to leave Mortar(Clone)", Play.Show());
        Do("frames 2");
        // Two frames in, the aim point sits at the minimum range.
        float start = Vector3.Distance(mortar.transform.position, Me.targetPoint.transform.position);
        Assert.Equal(mortar.minAttackDistance, start, 2);
        Do("key " + Controls.increaseRangeKey + " down", "frames 33", "key " + Controls.increaseRangeKey + " up", "frames 1");
        // 34 frames of increase: 34 x 0.02 x 15 = 10.2 units beyond the minimum.
        Assert.Equal(start + 34 * 0.02f * 15, Vector3.Distance(mortar.transform.position, Me.targetPoint.transform.position), 1);

        // The first shot waits for the reload the mortar starts with; the attack key before it does nothing.
        Do("tap " + Controls.attackKey);
        // The mortar starts reloading, so this press fires nothing and the reload bar shows.
        Assert.True(mortar.shootTimer > 0);
        Assert.True(Hud.reloadBackground.activeSelf);
        // Converts the remaining reload to frames with two to spare, for example 1.5 s to 77
        // frames, then fires; 150 frames let the shot reach the enemy.
        Do("frames " + (int)(mortar.shootTimer / 0.02f + 2), "tap " + Controls.attackKey, "frames 150");
        Assert.Null(Unit("Enemy_Idle"));

        // Leaving clears both links, and the notice names the mortar without the (Clone) suffix.
        Do("tap " + Controls.siegeWeaponKey);
        Assert.False(Me.useSiegeWeapon);
        Assert.Null(mortar.controlUnit);
        Assert.Contains("text SiegeNoticeText: Press " + Controls.siegeWeaponKey + " to use Mortar", Play.Show());
        Do("tap " + Controls.siegeWeaponKey);
        Assert.Same(mortar.gameObject, Me.siegeWeapon);
        Assert.Same(Me.GetComponent<Unit>(), mortar.controlUnit);
        Quaternion before = mortar.transform.rotation;
        Do("key D down", "frames 25", "key D up");
        // Manned again, D turns the mortar 26 x 0.02 x 20 = 10.4 degrees.
        Assert.Equal(26 * 0.02f * 20, Quaternion.Angle(before, mortar.transform.rotation), 1);
    }

    [Fact]
    public void ADestroyedSiegeWeaponNearerThanTheFreeOneLetsThePlayerManTheFreeOne()
    {
        // The ally mortar stands 2.5 units along +X from the player.
        Play.PlayerBattle(d => { d.gamemodeIndex = 1; d.weaponPrefabIndex = Mortar; }, (Player, 150, 150, 0), (Target, 150, 250, 0), (AllyMortar, 152.5f, 150, 0));
        Mortar_AI mine = Me.siegeWeapon.GetComponent<Mortar_AI>();
        Do("frames 60", "tap " + Controls.siegeWeaponKey);
        Assert.False(Me.useSiegeWeapon);
        // Single fails unless exactly one other mortar exists; destroying it leaves only the
        // player's own.
        Object.Destroy(Object.FindObjectsOfType<Mortar_AI>().Single(m => m != mine).gameObject);
        // Destroy takes effect at the end of the frame, so two frames pass before the notice is
        // read.
        Do("frames 2");
        Assert.Contains("text SiegeNoticeText: Press " + Controls.siegeWeaponKey + " to use Mortar", Play.Show());
        Do("tap " + Controls.siegeWeaponKey);
        Assert.Same(mine.gameObject, Me.siegeWeapon);
    }

    [Fact]
    public void ACrossbowAndAHandCannonShootOneShotEachAndTheHandCannonReloadsLonger()
    {
        foreach (int weapon in new[] { Crossbow, HandCannon })
        {
            Play.PlayerBattle(d => { d.gamemodeIndex = 1; d.weaponPrefabIndex = weapon; }, (Player, 150, 150, 0), (Target, 150, 250, 0));
            Do("tap " + Controls.attackKey, "frames 30");
            // 30 frames after one attack, exactly one projectile exists.
            Assert.Single(Object.FindObjectsOfType<Projectile>());
            Assert.True(Hud.reloadBackground.activeSelf);
            Do("frames 100");
            // 130 frames after firing, only the hand cannon is still reloading.
            Assert.Equal(weapon == HandCannon, Hud.reloadBackground.activeSelf);
        }
    }
}

/*
 * Round-trips a CustomBattleData through XmlSerializer and a temporary file, without loading a
 * scene. The battle is built with a terrain, two objects and camera settings. It is written and
 * read back with serializers given the same extra known types, read through an XmlReader, and
 * checked field by field.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using Xunit;

public class BattleFileTests
{
    /// <summary>
    /// A new serializer is made for each call; the extra types are the nested classes the data
    /// holds.
    /// </summary>
    static XmlSerializer Serializer()
    {
        // The same serializer call as CustomBattleEditor's save and load.
        return new XmlSerializer(typeof(CustomBattleData), new Type[] { typeof(CustomBattleData.CustomBattleObject), typeof(CustomBattleData.CustomTerrainData) });
    }

    [Fact]
    public void SavedBattleReadsBackWithUnitsTerrainAndCamera()
    {
        var terrain = new CustomBattleData.CustomTerrainData(false, true, false, true, 4711, CustomBattleData.CustomTerrainData.TerrainType.Desert, true, false, CustomBattleData.CustomTerrainData.CloudAmount.Many);
        var units = new[]
        {
            new CustomBattleData.CustomBattleObject(3, new SerializableVector3(1.5f, 2f, -3f), new SerializableVector3(new Vector3(0, 90, 0)), true, false, true, false),
            new CustomBattleData.CustomBattleObject(100001, (SerializableVector3)new Vector3(10, 0, 4), (SerializableVector3)Vector3.zero, new SerializableVector3(2, 2, 2)),
        };
        var data = new CustomBattleData("b", "b.xml", DateTime.Today, true, false, 1, units, terrain)
        {
            cameraPosition = new Vector3(4, 5, 6),
            cameraRotation = Quaternion.Euler(30, 45, 0),
            weaponPrefabIndex = 2,
        };

        // A Guid name keeps runs from sharing a file in the temp folder.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        using (var writer = new StreamWriter(path)) Serializer().Serialize(writer, data);
        CustomBattleData back;
        // The reader refuses DTDs and resolves no external resources while the file is read.
        using (XmlReader reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
        {
            // CanDeserialize checks that the reader's root element is one this serializer reads;
            // the same reader is then deserialized.
            Assert.True(Serializer().CanDeserialize(reader));
            back = (CustomBattleData)Serializer().Deserialize(reader);
        }
        // The file is deleted before the assertions, so a failing assertion leaves nothing behind.
        File.Delete(path);

        Assert.Equal(2, back.objects.Length);
        Assert.Equal(3, back.objects[0].id);
        // 1.5, 2 and -3 are exact in binary floating point, so exact equality is expected after
        // the text round trip.
        Assert.Equal(new Vector3(1.5f, 2f, -3f), back.objects[0].pos.UnityVector3);
        Assert.Equal(90f, back.objects[0].rot.y);
        Assert.True(back.objects[0].guardMode && back.objects[0].halfDistance);
        Assert.Equal(new Vector3(2, 2, 2), back.objects[1].scale.UnityVector3);
        Assert.Equal(4711, back.terrainData.seed);
        Assert.Equal(CustomBattleData.CustomTerrainData.CloudAmount.Many, back.terrainData.cloudAmount);
        Assert.True(back.terrainData.placeGrass && back.terrainData.weather && !back.terrainData.flat);
        Assert.Equal(1, back.gamemodeIndex);
        Assert.Equal(2, back.weaponPrefabIndex);
        Assert.Equal(new Vector3(4, 5, 6), back.cameraPosition);
        // Rotations are compared by angle, because a quaternion read back may differ in its last
        // bits or in sign while still naming the same rotation.
        Assert.True(Quaternion.Angle(Quaternion.Euler(30, 45, 0), back.cameraRotation) < 0.01f);
    }
}

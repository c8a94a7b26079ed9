using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// A Vector3 that can be written to a battle file: XmlSerializer stores the public fields x, y
/// and z and needs the parameterless constructor to read them back.
/// </summary>
[System.Serializable]
public class SerializableVector3
{
    public float x;
    public float y;
    public float z;

    /// <summary>
    /// Needed by XmlSerializer for loading.
    /// </summary>
    public SerializableVector3()
    {

    }

    public SerializableVector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public SerializableVector3(Vector3 vector) : this(vector.x, vector.y, vector.z)
    {

    }

    public static explicit operator SerializableVector3(Vector3 vector)
    {
        return new SerializableVector3(vector);
    }

    /// <summary>
    /// The value as a Unity vector. Not written to the file.
    /// </summary>
    [XmlIgnore]
    public Vector3 UnityVector3
    {
        get { return new Vector3(x, y, z); }
    }
}

using UnityEngine;

/// <summary>
/// Lets an arena fan without an animation clip cheer: it hops up and down from where it stands.
/// Speed, height and phase come from its position, so neighbouring fans do not move in step and
/// the shared random sequence is left alone.
/// </summary>
public class CharacterFanAnimation : MonoBehaviour
{
    private Vector3 standPosition;
    private float speed;
    private float height;
    private float phase;

    void Start()
    {
        standPosition = transform.position;

        float noiseA = Mathf.PerlinNoise(standPosition.x * 0.37f, standPosition.z * 0.37f);
        float noiseB = Mathf.PerlinNoise(standPosition.z * 0.53f + 11.3f, standPosition.x * 0.53f + 7.1f);

        speed = Mathf.Lerp(4f, 8f, noiseA);
        height = Mathf.Lerp(0.1f, 0.35f, noiseB);
        phase = (standPosition.x + standPosition.z) * 1.7f;
    }

    void Update()
    {
        phase += Time.deltaTime * speed;
        transform.position = standPosition + Vector3.up * (Mathf.Abs(Mathf.Sin(phase)) * height);
    }
}

// Plain stand-in for the Unity engine (not the engine itself): colliders, rigidbodies, the character controller, raycasts and a plain fixed-step contact simulation.
using System;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126,
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3,
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5,
    }

    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4,
    }

    /// <summary>One point of a contact.</summary>
    public struct ContactPoint
    {
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal Collider m_This;
        internal Collider m_Other;
        internal float m_Separation;

        /// <summary>A point on the touching surfaces.</summary>
        public Vector3 point { get { return m_Point; } }
        /// <summary>The contact normal, pointing away from the other collider towards this one.</summary>
        public Vector3 normal { get { return m_Normal; } }
        public Collider thisCollider { get { return m_This; } }
        public Collider otherCollider { get { return m_Other; } }
        /// <summary>Negative: how deep the colliders overlap.</summary>
        public float separation { get { return m_Separation; } }
    }

    /// <summary>What OnCollisionEnter receives: the OTHER side of the contact.</summary>
    public class Collision
    {
        internal Collider m_Collider;
        internal Rigidbody m_Rigidbody;
        internal ContactPoint[] m_Contacts = new ContactPoint[0];
        internal Vector3 m_RelativeVelocity;

        public Collider collider { get { return m_Collider; } }
        public Rigidbody rigidbody { get { return m_Rigidbody; } }

        /// <summary>The other side's Rigidbody transform, or its collider's transform when it has none.</summary>
        public Transform transform
        {
            get
            {
                if (m_Rigidbody != null) return m_Rigidbody.transform;
                return m_Collider != null ? m_Collider.transform : null;
            }
        }

        public GameObject gameObject
        {
            get
            {
                Transform t = transform;
                return t != null ? t.gameObject : null;
            }
        }

        public ContactPoint[] contacts { get { return m_Contacts; } }
        public int contactCount { get { return m_Contacts.Length; } }
        public ContactPoint GetContact(int index) { return m_Contacts[index]; }
        public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
        public Vector3 impulse { get { return Vector3.zero; } }
    }

    /// <summary>A ray's hit.</summary>
    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal float m_Distance;
        internal int m_Triangle;

        public Collider collider { get { return m_Collider; } }
        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public int triangleIndex { get { return m_Triangle; } }

        /// <summary>The hit collider's Rigidbody transform, or the collider's own transform.</summary>
        public Transform transform
        {
            get
            {
                if (m_Collider == null) return null;
                Rigidbody rb = m_Collider.attachedRigidbody;
                return rb != null ? rb.transform : m_Collider.transform;
            }
        }

        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
    }

    /// <summary>
    /// The base of the colliders (a Component with its own enabled switch). The shape in world
    /// space is worked out from the transform when needed and kept while neither the transform's
    /// matrix nor the collider's settings change.
    /// </summary>
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        /// <summary>The Rigidbody on this object or the nearest parent, or null.</summary>
        public Rigidbody attachedRigidbody { get { return Physics.FindBody(this); } }

        /// <summary>The world box around the collider.</summary>
        public Bounds bounds
        {
            get
            {
                UpdateShape();
                Bounds b = new Bounds();
                b.SetMinMax(aabbMin, aabbMax);
                return b;
            }
        }

        /// <summary>The point on the collider nearest to a position (the position itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 position)
        {
            UpdateShape();
            return Physics.ClosestPointOnShape(this, position);
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            UpdateShape();
            hitInfo = new RaycastHit();
            float t;
            Vector3 n;
            int tri;
            if (!Physics.RayShape(this, ray.origin, ray.direction, maxDistance, out t, out n, out tri)) return false;
            hitInfo = new RaycastHit { m_Collider = this, m_Point = ray.origin + ray.direction * t, m_Normal = n, m_Distance = t, m_Triangle = tri };
            return true;
        }

        // ---- shape (world space) ----

        internal const int KindNone = 0, KindCapsule = 1, KindBox = 2, KindMesh = 3;

        [NonSerialized] internal int id = Physics.NextId();
        [NonSerialized] internal bool registered;
        /// <summary>Shape used for contacts and overlaps: capsule (a sphere has p0 == p1), box, or mesh triangles.</summary>
        [NonSerialized] internal int kind;
        [NonSerialized] internal Vector3 p0, p1;
        [NonSerialized] internal float radius0;
        [NonSerialized] internal Vector3 boxCenter, axX, axY, axZ, half;
        [NonSerialized] internal Matrix4x4 world, inv;
        [NonSerialized] internal Mesh rayMesh;
        [NonSerialized] internal Vector3 aabbMin, aabbMax;
        [NonSerialized] internal int paramVersion;
        [NonSerialized] int m_BuiltParam = -1;
        [NonSerialized] int m_BuiltMeshVersion = -1;
        [NonSerialized] Mesh m_BuiltMesh;
        [NonSerialized] Matrix4x4 m_BuiltMatrix;
        /// <summary>Per-step cache of the attached Rigidbody (valid while bodyStep == Physics.step).</summary>
        [NonSerialized] internal Rigidbody body;
        [NonSerialized] internal int bodyStep = -1;

        internal void Changed() { paramVersion++; }

        internal void UpdateShape()
        {
            Transform t = transform;
            if (t == null) { kind = KindNone; return; }
            Matrix4x4 m = t.localToWorldMatrix;
            Mesh mesh = ShapeMesh();
            int meshVersion = mesh != null ? mesh.version : -1;
            if (m_BuiltParam == paramVersion && SameMatrix(ref m, ref m_BuiltMatrix) && ReferenceEquals(mesh, m_BuiltMesh) && meshVersion == m_BuiltMeshVersion)
                return;
            m_BuiltParam = paramVersion;
            m_BuiltMatrix = m;
            m_BuiltMesh = mesh;
            m_BuiltMeshVersion = meshVersion;
            world = m;
            inv = Physics.AffineInverse(m);
            rayMesh = null;
            BuildShape(ref m);
        }

        static bool SameMatrix(ref Matrix4x4 a, ref Matrix4x4 b)
        {
            return a.m00 == b.m00 && a.m01 == b.m01 && a.m02 == b.m02 && a.m03 == b.m03
                && a.m10 == b.m10 && a.m11 == b.m11 && a.m12 == b.m12 && a.m13 == b.m13
                && a.m20 == b.m20 && a.m21 == b.m21 && a.m22 == b.m22 && a.m23 == b.m23;
        }

        internal virtual Mesh ShapeMesh() { return null; }

        internal virtual void BuildShape(ref Matrix4x4 m) { kind = KindNone; aabbMin = aabbMax = new Vector3(m.m03, m.m13, m.m23); }

        internal static float Len(float x, float y, float z) { return (float)Math.Sqrt(x * x + y * y + z * z); }

        /// <summary>Sets a capsule along one local axis (0 x, 1 y, 2 z) from local centre, radius and height.</summary>
        internal void SetCapsule(ref Matrix4x4 m, Vector3 center, float radius, float height, int direction)
        {
            float sx = Len(m.m00, m.m10, m.m20), sy = Len(m.m01, m.m11, m.m21), sz = Len(m.m02, m.m12, m.m22);
            Vector3 axis;
            float along, across;
            switch (direction)
            {
                case 0: axis = new Vector3(m.m00, m.m10, m.m20); along = sx; across = Math.Max(sy, sz); break;
                case 2: axis = new Vector3(m.m02, m.m12, m.m22); along = sz; across = Math.Max(sx, sy); break;
                default: axis = new Vector3(m.m01, m.m11, m.m21); along = sy; across = Math.Max(sx, sz); break;
            }
            Vector3 c = m.MultiplyPoint3x4(center);
            float r = Math.Abs(radius) * across;
            float halfSeg = Math.Max(0f, Math.Abs(height) * 0.5f * along - r);
            Vector3 u = along > 1e-12f ? axis / along : new Vector3(0, 1, 0);
            p0 = c - u * halfSeg;
            p1 = c + u * halfSeg;
            radius0 = r;
            kind = KindCapsule;
            aabbMin = Vector3.Min(p0, p1) - new Vector3(r, r, r);
            aabbMax = Vector3.Max(p0, p1) + new Vector3(r, r, r);
        }

        /// <summary>Sets an oriented box from a local centre and size.</summary>
        internal void SetBox(ref Matrix4x4 m, Vector3 center, Vector3 size)
        {
            Vector3 cx = new Vector3(m.m00, m.m10, m.m20), cy = new Vector3(m.m01, m.m11, m.m21), cz = new Vector3(m.m02, m.m12, m.m22);
            float lx = cx.magnitude, ly = cy.magnitude, lz = cz.magnitude;
            axX = lx > 1e-12f ? cx / lx : new Vector3(1, 0, 0);
            axY = ly > 1e-12f ? cy / ly : new Vector3(0, 1, 0);
            axZ = lz > 1e-12f ? cz / lz : new Vector3(0, 0, 1);
            half = new Vector3(Math.Abs(size.x) * 0.5f * lx, Math.Abs(size.y) * 0.5f * ly, Math.Abs(size.z) * 0.5f * lz);
            boxCenter = m.MultiplyPoint3x4(center);
            kind = KindBox;
            Vector3 e = new Vector3(
                Math.Abs(axX.x) * half.x + Math.Abs(axY.x) * half.y + Math.Abs(axZ.x) * half.z,
                Math.Abs(axX.y) * half.x + Math.Abs(axY.y) * half.y + Math.Abs(axZ.y) * half.z,
                Math.Abs(axX.z) * half.x + Math.Abs(axY.z) * half.y + Math.Abs(axZ.z) * half.z);
            aabbMin = boxCenter - e;
            aabbMax = boxCenter + e;
        }

        // Registered when made (prefab templates too: queries skip them), so colliders built
        // before their Awake (during a scene build) are already found by raycasts.
        public Collider() { Physics.Register(this); }

        void Awake() { Physics.Register(this); }

        void OnDestroy() { Physics.Unregister(this); }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = new Vector3(1, 1, 1);

        public Vector3 center { get { return m_Center; } set { m_Center = value; Changed(); } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; Changed(); } }

        internal override void BuildShape(ref Matrix4x4 m) { SetBox(ref m, m_Center, m_Size); }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; Changed(); } }
        public float radius { get { return m_Radius; } set { m_Radius = value; Changed(); } }

        internal override void BuildShape(ref Matrix4x4 m)
        {
            float s = Math.Max(Len(m.m00, m.m10, m.m20), Math.Max(Len(m.m01, m.m11, m.m21), Len(m.m02, m.m12, m.m22)));
            Vector3 c = m.MultiplyPoint3x4(m_Center);
            float r = Math.Abs(m_Radius) * s;
            p0 = p1 = c;
            radius0 = r;
            kind = KindCapsule;
            aabbMin = c - new Vector3(r, r, r);
            aabbMax = c + new Vector3(r, r, r);
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] int m_Direction = 1;

        public Vector3 center { get { return m_Center; } set { m_Center = value; Changed(); } }
        public float radius { get { return m_Radius; } set { m_Radius = value; Changed(); } }
        public float height { get { return m_Height; } set { m_Height = value; Changed(); } }
        /// <summary>The capsule's axis: 0 = x, 1 = y, 2 = z.</summary>
        public int direction { get { return m_Direction; } set { m_Direction = value; Changed(); } }

        internal override void BuildShape(ref Matrix4x4 m) { SetCapsule(ref m, m_Center, m_Radius, m_Height, m_Direction); }
    }

    /// <summary>
    /// A collider made of a mesh's triangles (the generated terrain is one). Raycasts test the
    /// triangles. For contacts a concave mesh is its triangles; a convex one stands as its mesh's
    /// oriented bounding box. Two concave meshes never touch (as in the engine).
    /// </summary>
    public class MeshCollider : Collider
    {
        [SerializeField] Mesh m_SharedMesh;
        [SerializeField] bool m_Convex;

        public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; Changed(); } }
        public bool convex { get { return m_Convex; } set { m_Convex = value; Changed(); } }

        internal override Mesh ShapeMesh() { return m_SharedMesh; }

        internal override void BuildShape(ref Matrix4x4 m)
        {
            Mesh mesh = m_SharedMesh;
            if (mesh == null || mesh.vertexCount == 0)
            {
                kind = KindNone;
                aabbMin = aabbMax = new Vector3(m.m03, m.m13, m.m23);
                return;
            }
            Bounds lb = mesh.bounds;
            if (m_Convex)
            {
                SetBox(ref m, lb.center, lb.size);
            }
            else
            {
                kind = KindMesh;
                Bounds wb = Renderer.TransformBounds(lb, m);
                aabbMin = wb.min;
                aabbMax = wb.max;
            }
            rayMesh = mesh;
        }
    }

    /// <summary>
    /// A character controller: a capsule collider (upright) moved by Move. Move shifts the
    /// object by the motion, then keeps it standing on the ground below: a downward ray from the
    /// capsule's top against the solid colliders that are not part of a character (terrain,
    /// walls, buildings; see Physics.GroundRay) finds the ground; when the capsule's bottom is below it
    /// or less than skinWidth above it, the object is lifted or lowered onto it and isGrounded is
    /// set. Then the solid colliders it has run into push it back out sideways, so it stops at
    /// walls and other characters and slides along them (see Physics.PushOutSideways); it is then
    /// flagged Sides.
    /// </summary>
    public class CharacterController : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        public float slopeLimit = 45f;
        public float stepOffset = 0.3f;
        [SerializeField] float m_SkinWidth = 0.08f;
        public float minMoveDistance = 0.001f;
        public bool detectCollisions = true;

        [NonSerialized] bool m_Grounded;
        [NonSerialized] Vector3 m_Velocity;
        [NonSerialized] CollisionFlags m_Flags;

        public Vector3 center { get { return m_Center; } set { m_Center = value; Changed(); } }
        public float radius { get { return m_Radius; } set { m_Radius = value; Changed(); } }
        public float height { get { return m_Height; } set { m_Height = value; Changed(); } }
        public float skinWidth { get { return m_SkinWidth; } set { m_SkinWidth = value; } }

        /// <summary>Whether the last Move ended standing on the ground.</summary>
        public bool isGrounded { get { return m_Grounded; } }
        /// <summary>The last Move's actual displacement over the frame time.</summary>
        public Vector3 velocity { get { return m_Velocity; } }
        public CollisionFlags collisionFlags { get { return m_Flags; } }

        internal override void BuildShape(ref Matrix4x4 m) { SetCapsule(ref m, m_Center, m_Radius, m_Height, 1); }

        public CollisionFlags Move(Vector3 motion)
        {
            Transform t = transform;
            if (t == null || !enabled || m_GameObject == null || !m_GameObject.activeInHierarchy)
                return CollisionFlags.None;
            Vector3 before = t.position;
            bool blocked = false;
            if (motion.sqrMagnitude > 0f)
            {
                UpdateShape();
                Vector3 from = (p0 + p1) * 0.5f;
                t.position = before + motion;
                blocked = Physics.StopAtCharacters(this, from);
            }

            m_Grounded = false;
            m_Flags = CollisionFlags.None;
            UpdateShape();
            Vector3 top = p1 + new Vector3(0, radius0, 0);
            float bottom = p0.y - radius0;
            if (p0.y > p1.y)
            {
                top = p0 + new Vector3(0, radius0, 0);
                bottom = p1.y - radius0;
            }
            top.x = (p0.x + p1.x) * 0.5f;
            top.z = (p0.z + p1.z) * 0.5f;
            float skin = Math.Max(m_SkinWidth, 0.01f);
            float length = top.y - bottom + skin;
            RaycastHit hit;
            if (Physics.GroundRay(this, top, length, out hit))
            {
                float gap = bottom - hit.point.y;
                if (gap <= skin)
                {
                    t.position = t.position + new Vector3(0, -gap, 0);
                    m_Grounded = true;
                    m_Flags = CollisionFlags.Below;
                }
            }
            if (Physics.PushOutSideways(this, before) || blocked) m_Flags |= CollisionFlags.Sides;
            float dt = Time.deltaTime;
            m_Velocity = dt > 0f ? (t.position - before) / dt : Vector3.zero;
            return m_Flags;
        }

        /// <summary>Moves by speed × deltaTime plus gravity's pull (the ground snap does the rest).</summary>
        public bool SimpleMove(Vector3 speed)
        {
            Move(new Vector3(speed.x, 0, speed.z) * Time.deltaTime + Physics.gravity * Time.deltaTime * Time.deltaTime);
            return m_Grounded;
        }
    }

    /// <summary>
    /// A rigid body. Non-kinematic bodies are moved each fixed step: gravity (unless useGravity is
    /// off), forces, drag; frozen position axes do not move. Rotation is not simulated.
    /// </summary>
    public class Rigidbody : Component
    {
        [SerializeField] float m_Mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        public CollisionDetectionMode collisionDetectionMode;
        public bool detectCollisions = true;
        public Vector3 centerOfMass;
        public float maxAngularVelocity = 7f;

        [NonSerialized] Vector3 m_Velocity;
        [NonSerialized] Vector3 m_AngularVelocity;
        /// <summary>Velocity change waiting for the next step (forces × dt and impulses).</summary>
        [NonSerialized] internal Vector3 pendingAccel, pendingDeltaV;
        [NonSerialized] internal bool registered;
        [NonSerialized] internal Vector3 stepStart;
        [NonSerialized] internal Vector3 correction;
        [NonSerialized] internal int depth;
        [NonSerialized] internal Vector3 stepMove;
        /// <summary>The body a joint on this object connects to, this step (contacts between the two are skipped).</summary>
        [NonSerialized] internal Rigidbody jointPartner;

        public float mass { get { return m_Mass; } set { m_Mass = value > 1e-7f ? value : 1e-7f; } }
        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z), ForceMode.Force); }

        /// <summary>The velocity changes at the next fixed step (Force: F / mass × dt; Impulse: F / mass).</summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: pendingAccel += force / m_Mass; break;
                case ForceMode.Acceleration: pendingAccel += force; break;
                case ForceMode.Impulse: pendingDeltaV += force / m_Mass; break;
                case ForceMode.VelocityChange: pendingDeltaV += force; break;
            }
        }

        public void AddRelativeForce(Vector3 force) { AddForce(transform.TransformDirection(force), ForceMode.Force); }
        public void AddRelativeForce(Vector3 force, ForceMode mode) { AddForce(transform.TransformDirection(force), mode); }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, 0f, ForceMode.Force);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force);
        }

        /// <summary>
        /// A push away from the explosion, falling off linearly to nothing at the radius (a radius
        /// of 0 gives the full force at any distance). upwardsModifier moves the explosion's
        /// centre that far down for the direction only, which lifts the body.
        /// </summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            if (isKinematic) return;
            Vector3 pos = transform.position;
            float dist = (pos - explosionPosition).magnitude;
            float scale = 1f;
            if (explosionRadius > 0f)
            {
                if (dist > explosionRadius) return;
                scale = 1f - dist / explosionRadius;
            }
            Vector3 from = explosionPosition - new Vector3(0, upwardsModifier, 0);
            Vector3 dir = pos - from;
            if (dir.sqrMagnitude < 1e-12f) dir = new Vector3(0, 1, 0);
            AddForce(dir.normalized * (explosionForce * scale), mode);
        }

        public void AddTorque(Vector3 torque) { }
        public void AddTorque(Vector3 torque, ForceMode mode) { }

        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

        public void Sleep() { m_Velocity = Vector3.zero; }
        public void WakeUp() { }
        public bool IsSleeping() { return false; }

        public Rigidbody() { Physics.Register(this); }

        void Awake() { Physics.Register(this); }

        void OnDestroy() { Physics.Unregister(this); }
    }

    /// <summary>
    /// Queries (Raycast, OverlapSphere), collision filters (IgnoreCollision, IgnoreLayerCollision)
    /// and the fixed step: <see cref="Simulate"/> moves the bodies and reports new contacts.
    /// </summary>
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        static Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);
        public static Vector3 gravity { get { return s_Gravity; } set { s_Gravity = value; } }
        /// <summary>Whether queries hit triggers (on by default, as in the engine).</summary>
        public static bool queriesHitTriggers = true;

        static int s_NextId;
        internal static int NextId() { return ++s_NextId; }

        /// <summary>Counts fixed steps; per-step caches compare against it.</summary>
        internal static int step;

        static readonly List<Collider> s_Colliders = new List<Collider>();
        static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
        static readonly HashSet<long> s_Ignored = new HashSet<long>();
        static readonly uint[] s_LayerIgnore = new uint[32];
        static HashSet<long> s_Contacts = new HashSet<long>();
        static HashSet<long> s_NewContacts = new HashSet<long>();
        static readonly List<Collider> s_Live = new List<Collider>();
        static readonly List<Rigidbody> s_Moving = new List<Rigidbody>();
        static readonly List<Contact> s_Events = new List<Contact>();
        static readonly List<int> s_Tris = new List<int>();
        static Collider[] s_Sorted = new Collider[0];
        static bool s_InStep;

        const float Eps = 1e-6f;
        const float SweepSkin = 0.01f;
        const float Slop = 0.005f;

        // ------------------------------------------------------------------ registry

        internal static void Register(Collider c)
        {
            if (c.registered) return;
            c.registered = true;
            s_Colliders.Add(c);
            s_RegistryVersion++;
        }

        internal static void Unregister(Collider c)
        {
            if (!c.registered) return;
            c.registered = false;
            s_Colliders.Remove(c);
            s_RegistryVersion++;
        }

        internal static void Register(Rigidbody b)
        {
            if (b.registered) return;
            b.registered = true;
            s_Bodies.Add(b);
        }

        internal static void Unregister(Rigidbody b)
        {
            if (!b.registered) return;
            b.registered = false;
            s_Bodies.Remove(b);
        }

        /// <summary>Whether a collider takes part now: alive, enabled, on an active non-template object.</summary>
        static bool Usable(Collider c)
        {
            if (!Object.Alive(c) || !c.enabled) return false;
            GameObject go = c.m_GameObject;
            return go != null && !go.IsTemplate && go.activeInHierarchy;
        }

        internal static Rigidbody FindBody(Collider c)
        {
            if (s_InStep && c.bodyStep == step) return c.body;
            Rigidbody found = null;
            for (Transform t = c.transform; t != null; t = t.parent)
            {
                Rigidbody rb = t.m_GameObject.GetComponent<Rigidbody>();
                if (rb != null) { found = rb; break; }
            }
            if (s_InStep) { c.body = found; c.bodyStep = step; }
            return found;
        }

        static void PruneRegistry()
        {
            for (int i = s_Colliders.Count - 1; i >= 0; i--)
            {
                if (!Object.Alive(s_Colliders[i])) { s_Colliders[i].registered = false; s_Colliders.RemoveAt(i); }
            }
            for (int i = s_Bodies.Count - 1; i >= 0; i--)
            {
                if (!Object.Alive(s_Bodies[i])) { s_Bodies[i].registered = false; s_Bodies.RemoveAt(i); }
            }
        }

        /// <summary>Forgets contacts, ignored pairs and layer pairs and the registered colliders and bodies (a fresh engine, for tests).</summary>
        internal static void ResetState()
        {
            foreach (Collider c in s_Colliders) c.registered = false;
            foreach (Rigidbody b in s_Bodies) b.registered = false;
            s_Colliders.Clear();
            s_Bodies.Clear();
            s_Contacts.Clear();
            s_NewContacts.Clear();
            s_Ignored.Clear();
            Array.Clear(s_LayerIgnore, 0, s_LayerIgnore.Length);
            s_Events.Clear();
            s_Gravity = new Vector3(0f, -9.81f, 0f);
        }

        // ------------------------------------------------------------------ filters

        static long PairKey(int a, int b)
        {
            if (a > b) { int t = a; a = b; b = t; }
            return ((long)a << 32) | (uint)b;
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2) { IgnoreCollision(collider1, collider2, true); }

        /// <summary>Stops (or restarts) contacts between two colliders. A null collider is left alone.</summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (ReferenceEquals(collider1, null) || ReferenceEquals(collider2, null)) return;
            long key = PairKey(collider1.id, collider2.id);
            if (ignore) s_Ignored.Add(key);
            else s_Ignored.Remove(key);
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            if (ReferenceEquals(collider1, null) || ReferenceEquals(collider2, null)) return false;
            return s_Ignored.Contains(PairKey(collider1.id, collider2.id));
        }

        public static void IgnoreLayerCollision(int layer1, int layer2) { IgnoreLayerCollision(layer1, layer2, true); }

        /// <summary>Stops (or restarts) contacts between all colliders of two layers.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31)
            {
                Debug.LogError("layer numbers must be between 0 and 31");
                return;
            }
            if (ignore)
            {
                s_LayerIgnore[layer1] |= 1u << layer2;
                s_LayerIgnore[layer2] |= 1u << layer1;
            }
            else
            {
                s_LayerIgnore[layer1] &= ~(1u << layer2);
                s_LayerIgnore[layer2] &= ~(1u << layer1);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) return false;
            return (s_LayerIgnore[layer1] & (1u << layer2)) != 0;
        }

        static bool Ignored(Collider a, Collider b)
        {
            int la = a.m_GameObject.layer, lb = b.m_GameObject.layer;
            if (la >= 0 && la < 32 && lb >= 0 && lb < 32 && (s_LayerIgnore[la] & (1u << lb)) != 0) return true;
            return s_Ignored.Count > 0 && s_Ignored.Contains(PairKey(a.id, b.id));
        }

        static bool InMask(Collider c, int layerMask)
        {
            int l = c.m_GameObject.layer;
            return l >= 0 && l < 32 && (layerMask & (1 << l)) != 0;
        }

        // ------------------------------------------------------------------ raycasts

        public static bool Raycast(Vector3 origin, Vector3 direction)
        {
            RaycastHit h;
            return Raycast(origin, direction, out h, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
        {
            RaycastHit h;
            return Raycast(origin, direction, out h, maxDistance, DefaultRaycastLayers);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            RaycastHit h;
            return Raycast(origin, direction, out h, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            return Raycast(origin, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);
        }

        /// <summary>
        /// The nearest hit along the ray among the enabled colliders of active scene objects on the
        /// mask's layers (triggers included). A ray starting inside a box, sphere or capsule does
        /// not hit it; mesh triangles are hit from both sides.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float dl = direction.magnitude;
            if (dl < Eps || !(maxDistance >= 0f)) return false;
            return NearestHit(s_Colliders, origin, direction / dl, maxDistance, c =>
            {
                if (!Object.Alive(c) || !c.enabled || c.m_GameObject == null || c.m_GameObject.IsTemplate) return false;
                if (!InMask(c, layerMask)) return false;
                if (c.isTrigger && !queriesHitTriggers) return false;
                if (!s_InStep) c.UpdateShape();
                return true;
            }, c => c.m_GameObject.activeInHierarchy, out hitInfo);
        }

        public static bool Raycast(Ray ray) { RaycastHit h; return Raycast(ray.origin, ray.direction, out h, float.PositiveInfinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, float maxDistance) { RaycastHit h; return Raycast(ray.origin, ray.direction, out h, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) { RaycastHit h; return Raycast(ray.origin, ray.direction, out h, maxDistance, layerMask); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray.origin, ray.direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask); }

        /// <summary>
        /// The nearest hit of a ray (dir of unit length, up to maxT) among the colliders of list:
        /// usable picks the candidates and brings their shapes up to date; accept is asked only of
        /// those whose bounds the ray crosses.
        /// </summary>
        static bool NearestHit(List<Collider> list, Vector3 origin, Vector3 dir, float maxT, Func<Collider, bool> usable, Func<Collider, bool> accept, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float best = maxT;
            Collider bestCol = null;
            Vector3 bestN = Vector3.zero;
            int bestTri = -1;
            for (int i = 0; i < list.Count; i++)
            {
                Collider c = list[i];
                if (!usable(c)) continue;
                if (c.kind == Collider.KindNone && c.rayMesh == null) continue;
                float tEnter;
                if (!RayAabb(origin, dir, c.aabbMin, c.aabbMax, best, out tEnter)) continue;
                if (!accept(c)) continue;
                float t;
                Vector3 n;
                int tri;
                if (!RayShape(c, origin, dir, best, out t, out n, out tri)) continue;
                if (t <= best)
                {
                    best = t;
                    bestCol = c;
                    bestN = n;
                    bestTri = tri;
                }
            }
            if (bestCol == null) return false;
            hit = new RaycastHit { m_Collider = bestCol, m_Point = origin + dir * best, m_Normal = bestN, m_Distance = best, m_Triangle = bestTri };
            return true;
        }

        static readonly List<Collider> s_Ground = new List<Collider>();
        static int s_GroundFrame = -1, s_GroundRegistry = -1, s_RegistryVersion;

        /// <summary>
        /// The colliders a character controller can stand on: usable, solid, not a controller, not
        /// part of a character (an object whose root has a CharacterController: units, animals,
        /// siege engines and what they hold), and without a non-kinematic Rigidbody. Gathered
        /// once per frame (and again when colliders come or go).
        /// </summary>
        static List<Collider> GroundColliders()
        {
            if (s_GroundFrame == Time.frameCount && s_GroundRegistry == s_RegistryVersion) return s_Ground;
            s_GroundFrame = Time.frameCount;
            s_GroundRegistry = s_RegistryVersion;
            s_Ground.Clear();
            foreach (Collider c in s_Colliders)
            {
                if (!Usable(c) || c.isTrigger || c is CharacterController) continue;
                if (!InMask(c, DefaultRaycastLayers)) continue;
                Rigidbody body = FindBody(c);
                if (body != null && !body.isKinematic) continue;
                Transform root = c.transform.root;
                if (root != null && root.m_GameObject.GetComponent<CharacterController>() != null) continue;
                s_Ground.Add(c);
            }
            return s_Ground;
        }

        /// <summary>The downward ground ray of a character controller.</summary>
        /// <summary>
        /// Characters stand in each other's way: a controller that has moved into another enabled
        /// controller it did not touch before (from = its capsule centre before the move) is put
        /// back on the other's rim, on the ground plane, so it slides round it. Controllers that
        /// already overlapped (a rider kept on its mount's seat) are left alone. Broad phase: the
        /// others' boxes as last worked out, grown by <see cref="BlockerMargin"/>. Returns whether
        /// it was stopped.
        /// </summary>
        internal static bool StopAtCharacters(CharacterController cc, Vector3 from)
        {
            cc.UpdateShape();
            bool stopped = false;
            List<Collider> list = Blockers();
            for (int i = 0; i < list.Count; i++)
            {
                CharacterController o = list[i] as CharacterController;
                if (o == null) continue;
                if (o.aabbMin.x > cc.aabbMax.x + BlockerMargin || o.aabbMax.x < cc.aabbMin.x - BlockerMargin
                    || o.aabbMin.z > cc.aabbMax.z + BlockerMargin || o.aabbMax.z < cc.aabbMin.z - BlockerMargin) continue;
                if (ReferenceEquals(o, cc) || !Usable(o) || !o.detectCollisions || Ignored(cc, o)) continue;
                o.UpdateShape();
                if (cc.aabbMin.y > o.aabbMax.y || cc.aabbMax.y < o.aabbMin.y) continue;
                Vector3 centre = (o.p0 + o.p1) * 0.5f;
                Vector3 before = from - centre, after = (cc.p0 + cc.p1) * 0.5f - centre;
                before.y = 0f;
                after.y = 0f;
                float rim = cc.radius0 + o.radius0;
                if (before.magnitude < rim - SweepSkin || after.magnitude >= rim) continue;
                Vector3 away = after.sqrMagnitude > Eps ? after.normalized : before.normalized;
                cc.transform.position = cc.transform.position + away * (rim - after.magnitude);
                cc.UpdateShape();
                stopped = true;
            }
            return stopped;
        }

        static readonly List<Collider> s_Blockers = new List<Collider>();
        static readonly List<Collider> s_Near = new List<Collider>();
        static readonly List<float> s_NearHad = new List<float>();
        static int s_BlockerFrame = -1, s_BlockerRegistry = -1;
        /// <summary>How far a collider may have moved since its box was last worked out (each fixed step, and when the blocker list is gathered) and still be found by PushOutSideways' first cut.</summary>
        const float BlockerMargin = 0.75f;
        /// <summary>A contact whose normal, laid flat, is shorter than this comes from above or below (a rider on its mount) and does not push sideways.</summary>
        const float MinSideNormal = 0.5f;

        /// <summary>
        /// The colliders of scene objects that may stand in a character controller's way, with their
        /// shapes worked out: gathered once per frame (and again when colliders come or go). Whether
        /// one is enabled, solid, active and not a moving body is checked at each move.
        /// </summary>
        static List<Collider> Blockers()
        {
            if (s_BlockerFrame == Time.frameCount && s_BlockerRegistry == s_RegistryVersion) return s_Blockers;
            s_BlockerFrame = Time.frameCount;
            s_BlockerRegistry = s_RegistryVersion;
            s_Blockers.Clear();
            foreach (Collider c in s_Colliders)
            {
                if (!Object.Alive(c) || c.m_GameObject == null || c.m_GameObject.IsTemplate) continue;
                c.UpdateShape();
                s_Blockers.Add(c);
            }
            return s_Blockers;
        }

        /// <summary>
        /// A character controller's sideways push-out, after its move and ground snap: the enabled,
        /// solid colliders of active scene objects that its capsule overlaps push it back out along
        /// the contact normal laid flat (horizontally only), by the overlap's depth, so it stops at a
        /// wall or another character and slides along it. Left out: its own object tree (colliders
        /// under the same root), pairs and layers ignored by IgnoreCollision/IgnoreLayerCollision,
        /// controllers with detectCollisions off, colliders of non-kinematic Rigidbodies (falling or
        /// thrown things, ragdolls), colliders whose top is below stepOffset above its feet (ground and
        /// steps) and colliders wholly above its middle (a rider on its mount, whom the mount carries
        /// and who is put on its seat, or an overhang). The capsule tested starts stepOffset above the
        /// feet, so the ground under it does not push; nor does a contact mostly from above or below
        /// (a rider on its mount). Against another character (an object whose root has a
        /// CharacterController) it is pushed only by what the move added to their overlap: a move
        /// may not deepen it, but an overlap it had before (a player just off his horse, units that
        /// started in a heap) is left as it is, as StopAtCharacters does. The push is at most the
        /// move's sideways length (before = the position before the move) plus a quarter of the
        /// radius. Broad phase: the colliders' boxes as last worked out, grown by
        /// <see cref="BlockerMargin"/>. Returns whether it was pushed.
        /// </summary>
        internal static bool PushOutSideways(CharacterController cc, Vector3 before)
        {
            cc.UpdateShape();
            if (cc.kind != Collider.KindCapsule) return false;
            Transform own = cc.transform;
            Transform ownRoot = own.root;
            float r = cc.radius0;
            float lowY = Math.Min(cc.p0.y, cc.p1.y), topY = Math.Max(cc.p0.y, cc.p1.y);
            float stepTop = lowY - r + Math.Max(0f, cc.stepOffset);
            float bottomY = Math.Min(stepTop + r, topY);
            float midY = (lowY + topY) * 0.5f;
            float x0 = (cc.p0.x + cc.p1.x) * 0.5f, z0 = (cc.p0.z + cc.p1.z) * 0.5f;
            Vector3 now = own.position;
            float moveX = now.x - before.x, moveZ = now.z - before.z;
            Vector3 b0 = new Vector3(x0 - moveX, bottomY, z0 - moveZ), b1 = new Vector3(x0 - moveX, topY, z0 - moveZ);

            // First cut: boxes (as last worked out) near the capsule's.
            float g = BlockerMargin + r;
            Vector3 qMin = new Vector3(x0 - g, stepTop - BlockerMargin, z0 - g), qMax = new Vector3(x0 + g, topY + r + BlockerMargin, z0 + g);
            List<Collider> list = Blockers();
            s_Near.Clear();
            s_NearHad.Clear();
            for (int i = 0; i < list.Count; i++)
            {
                Collider o = list[i];
                if (o.aabbMin.x > qMax.x || o.aabbMax.x < qMin.x || o.aabbMin.z > qMax.z || o.aabbMax.z < qMin.z || o.aabbMin.y > qMax.y || o.aabbMax.y < qMin.y) continue;
                if (ReferenceEquals(o, cc) || !Object.Alive(o) || !o.enabled || o.isTrigger) continue;
                GameObject go = o.m_GameObject;
                if (go == null || go.IsTemplate || !go.activeInHierarchy) continue;
                CharacterController other = o as CharacterController;
                if (other != null && !other.detectCollisions) continue;
                o.UpdateShape();
                if (o.kind == Collider.KindNone || o.aabbMax.y < stepTop || o.aabbMin.y > midY) continue;
                if (ReferenceEquals(o.transform.root, ownRoot) || Ignored(cc, o)) continue;
                Rigidbody body = FindBody(o);
                if (body != null && !body.isKinematic) continue;
                // Another character's part: the overlap it had before the move is its own to keep.
                float had = 0f;
                Contact was;
                Transform root = o.transform.root;
                if (root.m_GameObject.GetComponent<CharacterController>() != null && CapsuleVs(b0, b1, r, o, out was)) had = was.depth;
                s_Near.Add(o);
                s_NearHad.Add(had);
            }
            if (s_Near.Count == 0) return false;

            // A few rounds: each takes every overlap's push (its depth along the flat normal) and
            // moves by the largest push each way on each axis, so several contacts on one side (a
            // wall of several boxes) do not add up, and pushes from opposite sides (a character
            // squeezed in a crowd) balance, leaving the neighbours to make room on their own moves.
            float x = x0, z = z0;
            bool pushed = false;
            for (int round = 0; round < 3; round++)
            {
                bool any = false;
                float posX = 0f, negX = 0f, posZ = 0f, negZ = 0f;
                for (int i = 0; i < s_Near.Count; i++)
                {
                    Collider o = s_Near[i];
                    if (o.aabbMin.x > x + r || o.aabbMax.x < x - r || o.aabbMin.z > z + r || o.aabbMax.z < z - r) continue;
                    if (o.aabbMin.y > topY + r || o.aabbMax.y < bottomY - r) continue;
                    Contact ct;
                    if (!CapsuleVs(new Vector3(x, bottomY, z), new Vector3(x, topY, z), r, o, out ct)) continue;
                    float flat = (float)Math.Sqrt(ct.normal.x * ct.normal.x + ct.normal.z * ct.normal.z);
                    float depth = ct.depth - s_NearHad[i];
                    if (flat < MinSideNormal || !(depth > 1e-5f)) continue;
                    float ux = ct.normal.x / flat * depth, uz = ct.normal.z / flat * depth;
                    if (ux > posX) posX = ux; else if (ux < negX) negX = ux;
                    if (uz > posZ) posZ = uz; else if (uz < negZ) negZ = uz;
                    any = true;
                }
                if (!any) break;
                pushed = true;
                x += posX + negX;
                z += posZ + negZ;
            }
            s_Near.Clear();
            s_NearHad.Clear();
            if (!pushed) return false;
            // At most the move's own sideways length and a quarter of the radius: enough to undo a
            // step into a wall or a character, while one that was put deep into a wall comes out
            // over a few frames instead of flying.
            float dx = x - x0, dz = z - z0;
            float dist = (float)Math.Sqrt(dx * dx + dz * dz);
            float most = (float)Math.Sqrt(moveX * moveX + moveZ * moveZ) + 0.25f * r;
            if (dist > most) { dx *= most / dist; dz *= most / dist; }
            own.position = own.position + new Vector3(dx, 0f, dz);
            cc.UpdateShape();
            return true;
        }

        internal static bool GroundRay(CharacterController cc, Vector3 top, float length, out RaycastHit hit)
        {
            Transform own = cc.transform;
            return NearestHit(GroundColliders(), top, new Vector3(0, -1, 0), length, o =>
            {
                if (!Object.Alive(o) || !o.enabled || o.m_GameObject == null || o.isTrigger) return false;
                o.UpdateShape();
                return true;
            }, o =>
            {
                for (Transform t = o.transform; t != null; t = t.parent)
                    if (ReferenceEquals(t, own)) return false;
                return !Ignored(cc, o);
            }, out hit);
        }

        /// <summary>Ray against one collider's shape (triangles for a mesh collider); false when it starts inside a solid.</summary>
        internal static bool RayShape(Collider c, Vector3 o, Vector3 d, float maxT, out float t, out Vector3 n, out int tri)
        {
            tri = -1;
            if (c.rayMesh != null)
                return RayMesh(c, o, d, maxT, out t, out n, out tri);
            switch (c.kind)
            {
                case Collider.KindCapsule:
                    if (RayCapsule(o, d, c.p0, c.p1, c.radius0, out t, out n) && t <= maxT) return true;
                    return false;
                case Collider.KindBox:
                    if (RayBox(o, d, c.boxCenter, c.axX, c.axY, c.axZ, c.half, out t, out n) && t <= maxT) return true;
                    return false;
            }
            t = 0f;
            n = Vector3.zero;
            return false;
        }

        static bool RayMesh(Collider c, Vector3 o, Vector3 d, float maxT, out float t, out Vector3 n, out int tri)
        {
            t = 0f;
            n = Vector3.zero;
            tri = -1;
            MeshTree tree = MeshTree.Of(c.rayMesh);
            if (tree == null) return false;
            Matrix4x4 inv = c.inv;
            Vector3 lo = inv.MultiplyPoint3x4(o);
            Vector3 ld = inv.MultiplyVector(d);
            if (!tree.Raycast(lo, ld, maxT, out t, out tri)) return false;
            Vector3 ln = tree.Normal(tri);
            // Normals go to world space by the inverse transpose.
            n = new Vector3(inv.m00 * ln.x + inv.m10 * ln.y + inv.m20 * ln.z,
                            inv.m01 * ln.x + inv.m11 * ln.y + inv.m21 * ln.z,
                            inv.m02 * ln.x + inv.m12 * ln.y + inv.m22 * ln.z).normalized;
            if (Vector3.Dot(n, d) > 0f) n = -n;
            return true;
        }

        // ------------------------------------------------------------------ overlaps

        public static Collider[] OverlapSphere(Vector3 position, float radius) { return OverlapSphere(position, radius, AllLayers); }

        /// <summary>The enabled colliders of active scene objects on the mask's layers that the sphere touches (triggers included).</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> found = new List<Collider>();
            Vector3 r = new Vector3(radius, radius, radius);
            Vector3 qMin = position - r, qMax = position + r;
            List<Collider> list = s_Colliders;
            for (int i = 0; i < list.Count; i++)
            {
                Collider c = list[i];
                if (!Object.Alive(c) || !c.enabled || c.m_GameObject == null || c.m_GameObject.IsTemplate) continue;
                if (!InMask(c, layerMask)) continue;
                if (c.isTrigger && !queriesHitTriggers) continue;
                if (!s_InStep) c.UpdateShape();
                if (c.kind == Collider.KindNone) continue;
                if (!AabbOverlap(qMin, qMax, c.aabbMin, c.aabbMax)) continue;
                GameObject go = c.m_GameObject;
                if (go.IsTemplate || !go.activeInHierarchy) continue;
                Contact ct;
                if (CapsuleVs(position, position, radius, c, out ct)) found.Add(c);
            }
            return found.ToArray();
        }

        internal static Vector3 ClosestPointOnShape(Collider c, Vector3 p)
        {
            switch (c.kind)
            {
                case Collider.KindCapsule:
                {
                    Vector3 q = ClosestOnSegment(p, c.p0, c.p1);
                    Vector3 d = p - q;
                    float l = d.magnitude;
                    if (l <= c.radius0) return p;
                    return q + d * (c.radius0 / l);
                }
                case Collider.KindBox:
                    return ClosestOnBox(p, c.boxCenter, c.axX, c.axY, c.axZ, c.half);
                case Collider.KindMesh:
                {
                    Contact ct;
                    if (MeshClosest(c, p, p, float.PositiveInfinity, out ct)) return ct.point;
                    return p;
                }
            }
            return c.transform != null ? c.transform.position : p;
        }

        // ------------------------------------------------------------------ the fixed step

        /// <summary>
        /// One fixed step, called by the engine after the FixedUpdate messages: moves the
        /// non-kinematic bodies (swept along their path so fast ones stop at the first thing in the
        /// way), finds pairs that began to touch (OnCollisionEnter needs a non-kinematic body on
        /// one side; OnTriggerEnter a trigger and a body or character controller on one side),
        /// stops bodies from moving into what they touch, then sends the messages.
        /// </summary>
        internal static void Simulate(float dt)
        {
            if (!(dt > 0f)) return;
            step++;
            s_InStep = true;
            s_Events.Clear();
            try
            {
                PruneRegistry();
                CollectLive();
                Integrate(dt);
                foreach (Collider c in s_Live) c.UpdateShape();
                FindContacts(dt);
                ApplyCorrections();
            }
            finally
            {
                s_InStep = false;
            }
            HashSet<long> swap = s_Contacts;
            s_Contacts = s_NewContacts;
            s_NewContacts = swap;
            s_NewContacts.Clear();
            Dispatch();
        }

        static void CollectLive()
        {
            s_Live.Clear();
            foreach (Collider c in s_Colliders)
            {
                if (!Usable(c)) continue;
                c.UpdateShape();
                FindBody(c);
                s_Live.Add(c);
            }
        }

        static void Integrate(float dt)
        {
            s_Moving.Clear();
            foreach (Rigidbody b in s_Bodies)
            {
                if (!Object.Alive(b) || b.m_GameObject == null || b.m_GameObject.IsTemplate || !b.m_GameObject.activeInHierarchy) continue;
                b.jointPartner = null;
                foreach (Component comp in b.m_GameObject.components)
                {
                    Joint j = comp as Joint;
                    if (j != null && !j.destroyed && !j.enableCollision && j.connectedBody != null) { b.jointPartner = j.connectedBody; break; }
                }
                if (b.isKinematic)
                {
                    b.pendingAccel = Vector3.zero;
                    b.pendingDeltaV = Vector3.zero;
                    continue;
                }
                int depth = 0;
                for (Transform t = b.transform.parent; t != null; t = t.parent) depth++;
                b.depth = depth;
                b.stepStart = b.transform.position;
                b.correction = Vector3.zero;
                b.stepMove = Vector3.zero;
                s_Moving.Add(b);
            }
            // Parents first: a body set after its parent keeps its own world position.
            s_Moving.Sort((x, y) => x.depth != y.depth ? x.depth.CompareTo(y.depth) : 0);
            for (int i = 0; i < s_Moving.Count; i++)
            {
                Rigidbody b = s_Moving[i];
                Vector3 v = b.velocity + b.pendingDeltaV + b.pendingAccel * dt;
                if (b.useGravity) v += s_Gravity * dt;
                b.pendingAccel = Vector3.zero;
                b.pendingDeltaV = Vector3.zero;
                if (b.drag > 0f) v *= 1f / (1f + b.drag * dt);
                RigidbodyConstraints k = b.constraints;
                if ((k & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
                if ((k & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
                if ((k & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
                b.velocity = v;
                Vector3 d = v * dt;
                if (d.sqrMagnitude <= 0f) continue;
                d = Sweep(b, d);
                b.stepMove = d;
                if (d.sqrMagnitude > 0f) b.transform.position = b.stepStart + d;
            }
        }

        /// <summary>
        /// The part of the move d a body can make before its first non-trigger collider reaches
        /// another collider: a ray from each collider's centre, against the others grown by the
        /// collider's thickness, stopping with the leading surface just inside the obstacle.
        /// </summary>
        static Vector3 Sweep(Rigidbody b, Vector3 d)
        {
            float len = d.magnitude;
            if (len < Eps) return d;
            Vector3 dir = d / len;
            float travel = len;
            foreach (Collider c in s_Live)
            {
                if (!ReferenceEquals(c.body, b) || c.isTrigger || c.kind == Collider.KindNone) continue;
                Vector3 origin;
                float e, s;
                SweepParams(c, dir, out origin, out e, out s);
                // A move well within the collider's own thickness needs no sweep: the overlap test
                // after the move catches the contact.
                if (len < 0.25f * s) continue;
                float reach = len + e;
                Vector3 sMin = Vector3.Min(c.aabbMin, c.aabbMin + d), sMax = Vector3.Max(c.aabbMax, c.aabbMax + d);
                foreach (Collider o in s_Live)
                {
                    if (ReferenceEquals(o.body, b) && o.body != null) continue;
                    if (ReferenceEquals(o, c) || o.isTrigger || o.kind == Collider.KindNone) continue;
                    if (!AabbOverlap(sMin, sMax, o.aabbMin, o.aabbMax)) continue;
                    if (Ignored(c, o)) continue;
                    Vector3 grow = new Vector3(s, s, s);
                    float tEnter;
                    if (!RayAabb(origin, dir, o.aabbMin - grow, o.aabbMax + grow, reach, out tEnter)) continue;
                    float h;
                    bool grown;
                    Vector3 hn;
                    if (!RayGrown(o, origin, dir, s, reach, out h, out grown, out hn)) continue;
                    float allowed = h - (grown ? e - s : e);
                    // A mesh (the ground) is met by the collider's side facing it, not by its far end
                    // along the path: a long box falling slantwise would stop short and hover.
                    float cos = -Vector3.Dot(dir, hn);
                    if (!grown && cos > Eps)
                    {
                        Vector3 unused;
                        float en, sn;
                        SweepParams(c, hn, out unused, out en, out sn);
                        allowed = h - en / cos;
                    }
                    float move = Math.Max(0f, Math.Min(travel, allowed + SweepSkin));
                    if (move < travel) travel = move;
                }
            }
            return dir * travel;
        }

        static void SweepParams(Collider c, Vector3 dir, out Vector3 origin, out float e, out float s)
        {
            switch (c.kind)
            {
                case Collider.KindCapsule:
                {
                    origin = (c.p0 + c.p1) * 0.5f;
                    s = c.radius0;
                    e = c.radius0 + Math.Abs(Vector3.Dot(dir, c.p1 - c.p0)) * 0.5f;
                    return;
                }
                case Collider.KindBox:
                {
                    origin = c.boxCenter;
                    e = Math.Abs(Vector3.Dot(dir, c.axX)) * c.half.x + Math.Abs(Vector3.Dot(dir, c.axY)) * c.half.y + Math.Abs(Vector3.Dot(dir, c.axZ)) * c.half.z;
                    s = Math.Min(e, Math.Min(c.half.x, Math.Min(c.half.y, c.half.z)));
                    return;
                }
                default:
                {
                    origin = (c.aabbMin + c.aabbMax) * 0.5f;
                    Vector3 h = (c.aabbMax - c.aabbMin) * 0.5f;
                    e = Math.Abs(dir.x) * h.x + Math.Abs(dir.y) * h.y + Math.Abs(dir.z) * h.z;
                    s = 0f;
                    return;
                }
            }
        }

        static bool RayGrown(Collider o, Vector3 origin, Vector3 dir, float s, float maxT, out float t, out bool grown, out Vector3 n)
        {
            n = Vector3.zero;
            int tri;
            switch (o.kind)
            {
                case Collider.KindCapsule:
                    grown = true;
                    return RayCapsule(origin, dir, o.p0, o.p1, o.radius0 + s, out t, out n) && t <= maxT;
                case Collider.KindBox:
                    grown = true;
                    return RayBox(origin, dir, o.boxCenter, o.axX, o.axY, o.axZ, o.half + new Vector3(s, s, s), out t, out n) && t <= maxT;
                case Collider.KindMesh:
                    grown = false;
                    return RayMesh(o, origin, dir, maxT, out t, out n, out tri);
            }
            grown = false;
            t = 0f;
            return false;
        }

        struct Contact
        {
            public Collider a, b;
            public bool trigger;
            public Vector3 point;
            /// <summary>From b towards a.</summary>
            public Vector3 normal;
            public float depth;
        }

        static void FindContacts(float dt)
        {
            int n = s_Live.Count;
            if (s_Sorted.Length < n) s_Sorted = new Collider[Math.Max(n, s_Sorted.Length * 2)];
            s_Live.CopyTo(s_Sorted);
            Array.Sort(s_Sorted, 0, n, ByMinX.Instance);
            for (int i = 0; i < n; i++)
            {
                Collider a = s_Sorted[i];
                if (a.kind == Collider.KindNone) continue;
                for (int j = i + 1; j < n; j++)
                {
                    Collider b = s_Sorted[j];
                    if (b.aabbMin.x > a.aabbMax.x) break;
                    if (b.kind == Collider.KindNone) continue;
                    if (b.aabbMin.y > a.aabbMax.y || b.aabbMax.y < a.aabbMin.y || b.aabbMin.z > a.aabbMax.z || b.aabbMax.z < a.aabbMin.z) continue;
                    Pair(a, b, dt);
                }
            }
        }

        sealed class ByMinX : IComparer<Collider>
        {
            public static readonly ByMinX Instance = new ByMinX();
            public int Compare(Collider x, Collider y)
            {
                int c = x.aabbMin.x.CompareTo(y.aabbMin.x);
                return c != 0 ? c : x.id.CompareTo(y.id);
            }
        }

        static bool IsDynamic(Rigidbody r) { return r != null && !r.isKinematic; }

        static void Pair(Collider a, Collider b, float dt)
        {
            Rigidbody ra = a.body, rb = b.body;
            if (ra != null && ReferenceEquals(ra, rb)) return;
            // Bodies held by a joint do not collide with each other (unless the joint says so).
            if (ra != null && rb != null && (ReferenceEquals(ra.jointPartner, rb) || ReferenceEquals(rb.jointPartner, ra))) return;
            if ((ra != null && !ra.detectCollisions) || (rb != null && !rb.detectCollisions)) return;
            bool trigger = a.isTrigger || b.isTrigger;
            bool aDyn = IsDynamic(ra), bDyn = IsDynamic(rb);
            if (trigger)
            {
                if (ra == null && rb == null && !(a is CharacterController) && !(b is CharacterController)) return;
            }
            else if (!aDyn && !bDyn)
            {
                return;
            }
            if (Ignored(a, b)) return;
            Contact ct;
            if (!Overlap(a, b, out ct)) return;
            ct.a = a;
            ct.b = b;
            ct.trigger = trigger;
            long key = PairKey(a.id, b.id);
            s_NewContacts.Add(key);
            if (!s_Contacts.Contains(key)) s_Events.Add(ct);
            if (trigger) return;
            if (aDyn) Respond(ra, ct.normal, ct.depth, bDyn ? 0.5f : 1f, dt);
            if (bDyn) Respond(rb, -ct.normal, ct.depth, aDyn ? 0.5f : 1f, dt);
        }

        /// <summary>Stops a body's motion into a surface (normal towards the body), damps sliding on ground and plans a push out.</summary>
        static void Respond(Rigidbody r, Vector3 n, float depth, float share, float dt)
        {
            Vector3 v = r.velocity;
            float vn = Vector3.Dot(v, n);
            if (vn < 0f) v -= n * vn;
            if (n.y > 0.5f)
            {
                // Ground-like contact: sliding dies down (a plain friction).
                Vector3 along = n * Vector3.Dot(v, n);
                Vector3 vt = (v - along) * Math.Max(0f, 1f - 5f * dt);
                if (vt.sqrMagnitude < 0.0025f) vt = Vector3.zero;
                v = along + vt;
            }
            RigidbodyConstraints k = r.constraints;
            if ((k & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((k & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((k & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            r.velocity = v;
            float push = (depth - Slop) * share;
            if (push > 0f)
            {
                Vector3 c = n * Math.Min(push, 0.5f);
                Vector3 cur = r.correction;
                // Keep the largest push on each axis (several contacts on one side do not add up).
                cur.x = Math.Abs(c.x) > Math.Abs(cur.x) ? c.x : cur.x;
                cur.y = Math.Abs(c.y) > Math.Abs(cur.y) ? c.y : cur.y;
                cur.z = Math.Abs(c.z) > Math.Abs(cur.z) ? c.z : cur.z;
                r.correction = cur;
            }
        }

        static void ApplyCorrections()
        {
            foreach (Rigidbody b in s_Moving)
            {
                if (!Object.Alive(b)) continue;
                Vector3 c = b.correction;
                RigidbodyConstraints k = b.constraints;
                if ((k & RigidbodyConstraints.FreezePositionX) != 0) c.x = 0f;
                if ((k & RigidbodyConstraints.FreezePositionY) != 0) c.y = 0f;
                if ((k & RigidbodyConstraints.FreezePositionZ) != 0) c.z = 0f;
                if (c.sqrMagnitude > 0f) b.transform.position = b.transform.position + c;
                b.correction = Vector3.zero;
            }
        }

        static void Dispatch()
        {
            if (s_Events.Count == 0) return;
            Contact[] events = s_Events.ToArray();
            s_Events.Clear();
            foreach (Contact e in events)
            {
                // A message sent just before may have switched a side off (a projectile removing its
                // collider on impact): such contacts are not reported.
                if (!Usable(e.a) || !Usable(e.b) || Ignored(e.a, e.b)) continue;
                Rigidbody ra = FindBody(e.a), rb = FindBody(e.b);
                if (e.trigger)
                {
                    Send(e.a, ra, "OnTriggerEnter", e.b);
                    if (Usable(e.b)) Send(e.b, rb, "OnTriggerEnter", e.a);
                }
                else
                {
                    Vector3 va = ra != null ? ra.velocity : Vector3.zero, vb = rb != null ? rb.velocity : Vector3.zero;
                    Collision forA = new Collision
                    {
                        m_Collider = e.b,
                        m_Rigidbody = rb,
                        m_RelativeVelocity = vb - va,
                        m_Contacts = new[] { new ContactPoint { m_Point = e.point, m_Normal = e.normal, m_This = e.a, m_Other = e.b, m_Separation = -e.depth } },
                    };
                    Collision forB = new Collision
                    {
                        m_Collider = e.a,
                        m_Rigidbody = ra,
                        m_RelativeVelocity = va - vb,
                        m_Contacts = new[] { new ContactPoint { m_Point = e.point, m_Normal = -e.normal, m_This = e.b, m_Other = e.a, m_Separation = -e.depth } },
                    };
                    Send(e.a, ra, "OnCollisionEnter", forA);
                    if (Usable(e.b)) Send(e.b, rb, "OnCollisionEnter", forB);
                }
            }
        }

        /// <summary>Sends to the collider's object, and to its Rigidbody's object when that is another one.</summary>
        static void Send(Collider c, Rigidbody r, string message, object arg)
        {
            GameObject go = c.m_GameObject;
            if (go != null) Engine.SendMessage(go, message, arg, false);
            if (r != null && Object.Alive(r) && r.m_GameObject != null && !ReferenceEquals(r.m_GameObject, go))
                Engine.SendMessage(r.m_GameObject, message, arg, false);
        }

        // ------------------------------------------------------------------ narrow phase

        /// <summary>Whether two shapes overlap; the contact's normal points from b to a.</summary>
        static bool Overlap(Collider a, Collider b, out Contact ct)
        {
            ct = new Contact();
            int ka = a.kind, kb = b.kind;
            if (ka == Collider.KindCapsule)
                return CapsuleVs(a.p0, a.p1, a.radius0, b, out ct);
            if (kb == Collider.KindCapsule)
            {
                if (!CapsuleVs(b.p0, b.p1, b.radius0, a, out ct)) return false;
                ct.normal = -ct.normal;
                return true;
            }
            if (ka == Collider.KindBox && kb == Collider.KindBox)
                return BoxBox(a, b, out ct);
            if (ka == Collider.KindBox && kb == Collider.KindMesh)
                return BoxMesh(a, b, out ct);
            if (ka == Collider.KindMesh && kb == Collider.KindBox)
            {
                if (!BoxMesh(b, a, out ct)) return false;
                ct.normal = -ct.normal;
                return true;
            }
            return false;
        }

        /// <summary>A capsule (segment p0-p1 grown by r; a sphere when p0 == p1) against a shape; normal from the shape to the capsule.</summary>
        static bool CapsuleVs(Vector3 p0, Vector3 p1, float r, Collider o, out Contact ct)
        {
            ct = new Contact();
            switch (o.kind)
            {
                case Collider.KindCapsule:
                {
                    Vector3 c1, c2;
                    float d2 = ClosestSegSeg(p0, p1, o.p0, o.p1, out c1, out c2);
                    float rr = r + o.radius0;
                    if (d2 > rr * rr) return false;
                    float d = (float)Math.Sqrt(d2);
                    Vector3 n = d > Eps ? (c1 - c2) / d : AnyNormal(p1 - p0, o.p1 - o.p0);
                    ct.normal = n;
                    ct.depth = rr - d;
                    ct.point = c2 + n * o.radius0;
                    return true;
                }
                case Collider.KindBox:
                {
                    Vector3 segPt, boxPt;
                    float d2 = SegmentBox(p0, p1, o, out segPt, out boxPt);
                    if (d2 > r * r) return false;
                    float d = (float)Math.Sqrt(d2);
                    if (d > Eps)
                    {
                        ct.normal = (segPt - boxPt) / d;
                        ct.depth = r - d;
                        ct.point = boxPt;
                    }
                    else
                    {
                        float inside;
                        ct.normal = BoxFaceNormal(o, segPt, out inside);
                        ct.depth = r + inside;
                        ct.point = segPt;
                    }
                    return true;
                }
                case Collider.KindMesh:
                    return MeshClosest(o, p0, p1, r, out ct);
            }
            return false;
        }

        /// <summary>The closest approach of a segment grown by r to a mesh collider's triangles (within r).</summary>
        static bool MeshClosest(Collider o, Vector3 p0, Vector3 p1, float r, out Contact ct)
        {
            ct = new Contact();
            MeshTree tree = MeshTree.Of(o.rayMesh);
            if (tree == null) return false;
            float grow = float.IsInfinity(r) ? 1e9f : r;
            Vector3 qMin = Vector3.Min(p0, p1) - new Vector3(grow, grow, grow), qMax = Vector3.Max(p0, p1) + new Vector3(grow, grow, grow);
            s_Tris.Clear();
            tree.Query(o.inv, qMin, qMax, s_Tris);
            float best = float.PositiveInfinity;
            Vector3 bestSeg = Vector3.zero, bestTri = Vector3.zero, bestFace = Vector3.zero;
            Matrix4x4 m = o.world;
            foreach (int ti in s_Tris)
            {
                Vector3 a, b, c;
                tree.WorldTriangle(ti, ref m, out a, out b, out c);
                Vector3 sp, tp;
                float d2 = SegmentTriangle(p0, p1, a, b, c, out sp, out tp);
                if (d2 < best)
                {
                    best = d2;
                    bestSeg = sp;
                    bestTri = tp;
                    bestFace = Vector3.Cross(b - a, c - a);
                }
            }
            if (float.IsPositiveInfinity(best) || best > r * r) return false;
            float d = (float)Math.Sqrt(best);
            Vector3 n;
            if (d > 1e-4f) n = (bestSeg - bestTri) / d;
            else
            {
                n = bestFace.normalized;
                Vector3 mid = (p0 + p1) * 0.5f;
                if (Vector3.Dot(n, mid - bestTri) < 0f) n = -n;
                if (n.sqrMagnitude < 0.5f) n = new Vector3(0, 1, 0);
            }
            ct.normal = n;
            ct.depth = r - d;
            ct.point = bestTri;
            return true;
        }

        static Vector3 AnyNormal(Vector3 u, Vector3 v)
        {
            Vector3 n = Vector3.Cross(u, v);
            if (n.sqrMagnitude > Eps) return n.normalized;
            n = Vector3.Cross(u.sqrMagnitude > Eps ? u : new Vector3(1, 0, 0), new Vector3(0, 1, 0));
            if (n.sqrMagnitude > Eps) return n.normalized;
            return new Vector3(0, 1, 0);
        }

        /// <summary>For a point inside a box: the outward normal of the nearest face and the distance to it.</summary>
        static Vector3 BoxFaceNormal(Collider o, Vector3 p, out float dist)
        {
            Vector3 d = p - o.boxCenter;
            float lx = Vector3.Dot(d, o.axX), ly = Vector3.Dot(d, o.axY), lz = Vector3.Dot(d, o.axZ);
            float fx = o.half.x - Math.Abs(lx), fy = o.half.y - Math.Abs(ly), fz = o.half.z - Math.Abs(lz);
            if (fy <= fx && fy <= fz) { dist = Math.Max(0f, fy); return ly >= 0f ? o.axY : -o.axY; }
            if (fx <= fz) { dist = Math.Max(0f, fx); return lx >= 0f ? o.axX : -o.axX; }
            dist = Math.Max(0f, fz);
            return lz >= 0f ? o.axZ : -o.axZ;
        }

        static bool BoxBox(Collider a, Collider b, out Contact ct)
        {
            ct = new Contact();
            Vector3[] A = { a.axX, a.axY, a.axZ };
            Vector3[] B = { b.axX, b.axY, b.axZ };
            float[] ha = { a.half.x, a.half.y, a.half.z };
            float[] hb = { b.half.x, b.half.y, b.half.z };
            Vector3 t = a.boxCenter - b.boxCenter;
            float best = float.PositiveInfinity;
            Vector3 bestAxis = new Vector3(0, 1, 0);
            for (int k = 0; k < 15; k++)
            {
                Vector3 axis;
                if (k < 3) axis = A[k];
                else if (k < 6) axis = B[k - 3];
                else
                {
                    axis = Vector3.Cross(A[(k - 6) / 3], B[(k - 6) % 3]);
                    float l = axis.sqrMagnitude;
                    if (l < 1e-8f) continue;
                    axis /= (float)Math.Sqrt(l);
                }
                float ra = ha[0] * Math.Abs(Vector3.Dot(A[0], axis)) + ha[1] * Math.Abs(Vector3.Dot(A[1], axis)) + ha[2] * Math.Abs(Vector3.Dot(A[2], axis));
                float rb = hb[0] * Math.Abs(Vector3.Dot(B[0], axis)) + hb[1] * Math.Abs(Vector3.Dot(B[1], axis)) + hb[2] * Math.Abs(Vector3.Dot(B[2], axis));
                float dist = Vector3.Dot(t, axis);
                float overlap = ra + rb - Math.Abs(dist);
                if (overlap < 0f) return false;
                if (overlap < best)
                {
                    best = overlap;
                    bestAxis = dist >= 0f ? axis : -axis;
                }
            }
            ct.normal = bestAxis;
            ct.depth = best;
            Vector3 onB = ClosestOnBox(a.boxCenter, b.boxCenter, b.axX, b.axY, b.axZ, b.half);
            Vector3 onA = ClosestOnBox(b.boxCenter, a.boxCenter, a.axX, a.axY, a.axZ, a.half);
            ct.point = (onA + onB) * 0.5f;
            return true;
        }

        static bool BoxMesh(Collider box, Collider mesh, out Contact ct)
        {
            ct = new Contact();
            MeshTree tree = MeshTree.Of(mesh.rayMesh);
            if (tree == null) return false;
            s_Tris.Clear();
            tree.Query(mesh.inv, box.aabbMin, box.aabbMax, s_Tris);
            Matrix4x4 m = mesh.world;
            bool any = false;
            float bestDepth = -1f;
            foreach (int ti in s_Tris)
            {
                Vector3 a, b, c;
                tree.WorldTriangle(ti, ref m, out a, out b, out c);
                Vector3 axis;
                float depth;
                if (!BoxTriangle(box, a, b, c, out axis, out depth)) continue;
                if (depth > bestDepth)
                {
                    bestDepth = depth;
                    any = true;
                    ct.normal = axis;
                    ct.depth = depth;
                    ct.point = ClosestOnTriangle(box.boxCenter, a, b, c);
                }
            }
            return any;
        }

        /// <summary>Separating-axis test of a box and a triangle; the axis of least overlap points from the triangle to the box.</summary>
        static bool BoxTriangle(Collider box, Vector3 a, Vector3 b, Vector3 c, out Vector3 bestAxis, out float best)
        {
            bestAxis = new Vector3(0, 1, 0);
            best = float.PositiveInfinity;
            Vector3 ctr = box.boxCenter;
            Vector3 v0 = a - ctr, v1 = b - ctr, v2 = c - ctr;
            Vector3[] U = { box.axX, box.axY, box.axZ };
            float[] h = { box.half.x, box.half.y, box.half.z };
            Vector3 e0 = v1 - v0, e1 = v2 - v1, e2 = v0 - v2;
            Vector3 fn = Vector3.Cross(e0, v2 - v0);
            for (int k = 0; k < 13; k++)
            {
                Vector3 axis;
                if (k < 3) axis = U[k];
                else if (k == 3)
                {
                    axis = fn;
                    float l = axis.sqrMagnitude;
                    if (l < 1e-12f) return false;
                    axis /= (float)Math.Sqrt(l);
                }
                else
                {
                    int i = (k - 4) / 3, j = (k - 4) % 3;
                    Vector3 e = j == 0 ? e0 : j == 1 ? e1 : e2;
                    axis = Vector3.Cross(U[i], e);
                    float l = axis.sqrMagnitude;
                    if (l < 1e-10f) continue;
                    axis /= (float)Math.Sqrt(l);
                }
                float p0 = Vector3.Dot(v0, axis), p1 = Vector3.Dot(v1, axis), p2 = Vector3.Dot(v2, axis);
                float tMin = Math.Min(p0, Math.Min(p1, p2)), tMax = Math.Max(p0, Math.Max(p1, p2));
                float r = h[0] * Math.Abs(Vector3.Dot(U[0], axis)) + h[1] * Math.Abs(Vector3.Dot(U[1], axis)) + h[2] * Math.Abs(Vector3.Dot(U[2], axis));
                if (tMin > r || tMax < -r) return false;
                // The shorter way out for the box along this axis: +axis by tMax + r, -axis by r - tMin.
                float movePos = tMax + r, moveNeg = r - tMin;
                float overlap = movePos <= moveNeg ? movePos : moveNeg;
                Vector3 dirAxis = movePos <= moveNeg ? axis : -axis;
                if (overlap < best)
                {
                    best = overlap;
                    bestAxis = dirAxis;
                }
            }
            return true;
        }

        // ------------------------------------------------------------------ geometry

        internal static Matrix4x4 AffineInverse(Matrix4x4 m)
        {
            float a = m.m00, b = m.m01, c = m.m02, d = m.m10, e = m.m11, f = m.m12, g = m.m20, h = m.m21, k = m.m22;
            float A = e * k - f * h, B = -(d * k - f * g), C = d * h - e * g;
            float det = a * A + b * B + c * C;
            Matrix4x4 r = Matrix4x4.identity;
            if (Math.Abs(det) < 1e-30f)
            {
                r.m03 = -m.m03; r.m13 = -m.m13; r.m23 = -m.m23;
                return r;
            }
            float id = 1f / det;
            r.m00 = A * id; r.m01 = -(b * k - c * h) * id; r.m02 = (b * f - c * e) * id;
            r.m10 = B * id; r.m11 = (a * k - c * g) * id; r.m12 = -(a * f - c * d) * id;
            r.m20 = C * id; r.m21 = -(a * h - b * g) * id; r.m22 = (a * e - b * d) * id;
            float tx = m.m03, ty = m.m13, tz = m.m23;
            r.m03 = -(r.m00 * tx + r.m01 * ty + r.m02 * tz);
            r.m13 = -(r.m10 * tx + r.m11 * ty + r.m12 * tz);
            r.m23 = -(r.m20 * tx + r.m21 * ty + r.m22 * tz);
            return r;
        }

        static bool AabbOverlap(Vector3 aMin, Vector3 aMax, Vector3 bMin, Vector3 bMax)
        {
            return aMin.x <= bMax.x && aMax.x >= bMin.x && aMin.y <= bMax.y && aMax.y >= bMin.y && aMin.z <= bMax.z && aMax.z >= bMin.z;
        }

        /// <summary>Slab test; true when the ray meets the box within [0, maxT] (also when it starts inside).</summary>
        internal static bool RayAabb(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float maxT, out float tEnter)
        {
            float t0 = 0f, t1 = maxT;
            tEnter = 0f;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
                float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float lo = i == 0 ? min.x : i == 1 ? min.y : min.z;
                float hi = i == 0 ? max.x : i == 1 ? max.y : max.z;
                if (Math.Abs(di) < 1e-12f)
                {
                    if (oi < lo || oi > hi) return false;
                    continue;
                }
                float inv = 1f / di;
                float ta = (lo - oi) * inv, tb = (hi - oi) * inv;
                if (ta > tb) { float s = ta; ta = tb; tb = s; }
                if (ta > t0) t0 = ta;
                if (tb < t1) t1 = tb;
                if (t0 > t1) return false;
            }
            tEnter = t0;
            return true;
        }

        static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0f;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d);
            float cc = Vector3.Dot(m, m) - r * r;
            if (cc <= 0f) return false;
            if (b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            return t >= 0f;
        }

        /// <summary>Ray against a capsule (a sphere when a == b); false when the ray starts inside.</summary>
        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out Vector3 n)
        {
            t = 0f;
            n = Vector3.zero;
            Vector3 q = ClosestOnSegment(o, a, b);
            if ((o - q).sqrMagnitude <= r * r) return false;
            float best = float.PositiveInfinity;
            Vector3 ab = b - a;
            float abLen2 = Vector3.Dot(ab, ab);
            if (abLen2 > 1e-12f)
            {
                Vector3 ao = o - a;
                float abd = Vector3.Dot(ab, d), abao = Vector3.Dot(ab, ao);
                float A = abLen2 - abd * abd;
                float B = abLen2 * Vector3.Dot(ao, d) - abao * abd;
                float C = abLen2 * Vector3.Dot(ao, ao) - abao * abao - r * r * abLen2;
                if (A > 1e-12f)
                {
                    float disc = B * B - A * C;
                    if (disc >= 0f)
                    {
                        float tt = (-B - (float)Math.Sqrt(disc)) / A;
                        if (tt >= 0f)
                        {
                            float s = abao + tt * abd;
                            if (s >= 0f && s <= abLen2) best = tt;
                        }
                    }
                }
            }
            float ts;
            if (RaySphere(o, d, a, r, out ts) && ts < best) best = ts;
            if (abLen2 > 1e-12f && RaySphere(o, d, b, r, out ts) && ts < best) best = ts;
            if (float.IsPositiveInfinity(best)) return false;
            t = best;
            Vector3 p = o + d * t;
            n = (p - ClosestOnSegment(p, a, b)).normalized;
            return true;
        }

        /// <summary>Ray against an oriented box; false when the ray starts inside.</summary>
        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 c, Vector3 ax, Vector3 ay, Vector3 az, Vector3 h, out float t, out Vector3 n)
        {
            t = 0f;
            n = Vector3.zero;
            Vector3 rel = o - c;
            float t0 = float.NegativeInfinity, t1 = float.PositiveInfinity;
            int enterAxis = -1;
            float enterSign = 1f;
            for (int i = 0; i < 3; i++)
            {
                Vector3 axis = i == 0 ? ax : i == 1 ? ay : az;
                float hi = i == 0 ? h.x : i == 1 ? h.y : h.z;
                float oi = Vector3.Dot(rel, axis), di = Vector3.Dot(d, axis);
                if (Math.Abs(di) < 1e-12f)
                {
                    if (oi < -hi || oi > hi) return false;
                    continue;
                }
                float inv = 1f / di;
                float ta = (-hi - oi) * inv, tb = (hi - oi) * inv;
                float sign = -1f;
                if (ta > tb) { float s = ta; ta = tb; tb = s; sign = 1f; }
                if (ta > t0) { t0 = ta; enterAxis = i; enterSign = sign; }
                if (tb < t1) t1 = tb;
                if (t0 > t1) return false;
            }
            if (t0 < 0f || enterAxis < 0) return false;
            t = t0;
            Vector3 nAxis = enterAxis == 0 ? ax : enterAxis == 1 ? ay : az;
            n = nAxis * enterSign;
            return true;
        }

        internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float l = Vector3.Dot(ab, ab);
            if (l < 1e-12f) return a;
            float s = Vector3.Dot(p - a, ab) / l;
            if (s < 0f) s = 0f; else if (s > 1f) s = 1f;
            return a + ab * s;
        }

        /// <summary>Closest points of two segments; returns the squared distance.</summary>
        static float ClosestSegSeg(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a <= 1e-12f && e <= 1e-12f) { s = 0f; t = 0f; }
            else if (a <= 1e-12f) { s = 0f; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1e-12f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
            return (c1 - c2).sqrMagnitude;
        }

        static Vector3 ClosestOnBox(Vector3 p, Vector3 c, Vector3 ax, Vector3 ay, Vector3 az, Vector3 h)
        {
            Vector3 d = p - c;
            float x = Mathf.Clamp(Vector3.Dot(d, ax), -h.x, h.x);
            float y = Mathf.Clamp(Vector3.Dot(d, ay), -h.y, h.y);
            float z = Mathf.Clamp(Vector3.Dot(d, az), -h.z, h.z);
            return c + ax * x + ay * y + az * z;
        }

        /// <summary>Closest points of a segment and an oriented box; squared distance (0 when they meet).</summary>
        static float SegmentBox(Vector3 p0, Vector3 p1, Collider box, out Vector3 segPt, out Vector3 boxPt)
        {
            Vector3 c = box.boxCenter, ax = box.axX, ay = box.axY, az = box.axZ, h = box.half;
            // In the box's frame.
            Vector3 a = p0 - c, b = p1 - c;
            Vector3 la = new Vector3(Vector3.Dot(a, ax), Vector3.Dot(a, ay), Vector3.Dot(a, az));
            Vector3 lb = new Vector3(Vector3.Dot(b, ax), Vector3.Dot(b, ay), Vector3.Dot(b, az));
            Vector3 ls, lq;
            float d2 = SegmentAabbLocal(la, lb, h, out ls, out lq);
            segPt = c + ax * ls.x + ay * ls.y + az * ls.z;
            boxPt = c + ax * lq.x + ay * lq.y + az * lq.z;
            return d2;
        }

        static Vector3 ClampBox(Vector3 p, Vector3 h)
        {
            return new Vector3(Mathf.Clamp(p.x, -h.x, h.x), Mathf.Clamp(p.y, -h.y, h.y), Mathf.Clamp(p.z, -h.z, h.z));
        }

        static float SegmentAabbLocal(Vector3 a, Vector3 b, Vector3 h, out Vector3 segPt, out Vector3 boxPt)
        {
            // Does the segment pass through the box?
            Vector3 d = b - a;
            float t0 = 0f, t1 = 1f;
            bool meets = true;
            for (int i = 0; i < 3 && meets; i++)
            {
                float ai = i == 0 ? a.x : i == 1 ? a.y : a.z;
                float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float hi = i == 0 ? h.x : i == 1 ? h.y : h.z;
                if (Math.Abs(di) < 1e-12f)
                {
                    if (ai < -hi || ai > hi) meets = false;
                    continue;
                }
                float ta = (-hi - ai) / di, tb = (hi - ai) / di;
                if (ta > tb) { float s = ta; ta = tb; tb = s; }
                if (ta > t0) t0 = ta;
                if (tb < t1) t1 = tb;
                if (t0 > t1) meets = false;
            }
            if (meets)
            {
                segPt = a + d * t0;
                boxPt = segPt;
                return 0f;
            }
            // Otherwise the nearest approach is at an end of the segment or against an edge of the box.
            float best = float.PositiveInfinity;
            segPt = a;
            boxPt = a;
            Vector3 q = ClampBox(a, h);
            float dd = (a - q).sqrMagnitude;
            if (dd < best) { best = dd; segPt = a; boxPt = q; }
            q = ClampBox(b, h);
            dd = (b - q).sqrMagnitude;
            if (dd < best) { best = dd; segPt = b; boxPt = q; }
            if (d.sqrMagnitude > 1e-12f)
            {
                for (int axis = 0; axis < 3; axis++)
                {
                    for (int sa = -1; sa <= 1; sa += 2)
                    {
                        for (int sb = -1; sb <= 1; sb += 2)
                        {
                            Vector3 e0, e1;
                            if (axis == 0) { e0 = new Vector3(-h.x, sa * h.y, sb * h.z); e1 = new Vector3(h.x, sa * h.y, sb * h.z); }
                            else if (axis == 1) { e0 = new Vector3(sa * h.x, -h.y, sb * h.z); e1 = new Vector3(sa * h.x, h.y, sb * h.z); }
                            else { e0 = new Vector3(sa * h.x, sb * h.y, -h.z); e1 = new Vector3(sa * h.x, sb * h.y, h.z); }
                            Vector3 c1, c2;
                            dd = ClosestSegSeg(a, b, e0, e1, out c1, out c2);
                            if (dd < best) { best = dd; segPt = c1; boxPt = c2; }
                        }
                    }
                }
            }
            return best;
        }

        internal static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f)
            {
                float den = d1 - d3;
                return den != 0f ? a + ab * (d1 / den) : a;
            }
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f)
            {
                float den = d2 - d6;
                return den != 0f ? a + ac * (d2 / den) : a;
            }
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f)
            {
                float den = (d4 - d3) + (d5 - d6);
                return den != 0f ? b + (c - b) * ((d4 - d3) / den) : b;
            }
            float sum = va + vb + vc;
            if (Math.Abs(sum) < 1e-20f) return a;
            float denom = 1f / sum;
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        /// <summary>Closest points of a segment and a triangle; squared distance (0 when the segment crosses it).</summary>
        static float SegmentTriangle(Vector3 p0, Vector3 p1, Vector3 a, Vector3 b, Vector3 c, out Vector3 segPt, out Vector3 triPt)
        {
            Vector3 d = p1 - p0;
            float len = d.magnitude;
            if (len > 1e-9f)
            {
                float t;
                if (RayTriangle(p0, d / len, a, b, c, out t) && t <= len)
                {
                    segPt = p0 + d * (t / len);
                    triPt = segPt;
                    return 0f;
                }
            }
            float best;
            Vector3 q = ClosestOnTriangle(p0, a, b, c);
            best = (p0 - q).sqrMagnitude;
            segPt = p0;
            triPt = q;
            if (len <= 1e-9f) return best;
            q = ClosestOnTriangle(p1, a, b, c);
            float dd = (p1 - q).sqrMagnitude;
            if (dd < best) { best = dd; segPt = p1; triPt = q; }
            Vector3 c1, c2;
            dd = ClosestSegSeg(p0, p1, a, b, out c1, out c2);
            if (dd < best) { best = dd; segPt = c1; triPt = c2; }
            dd = ClosestSegSeg(p0, p1, b, c, out c1, out c2);
            if (dd < best) { best = dd; segPt = c1; triPt = c2; }
            dd = ClosestSegSeg(p0, p1, c, a, out c1, out c2);
            if (dd < best) { best = dd; segPt = c1; triPt = c2; }
            return best;
        }

        /// <summary>Ray and triangle, both faces; t ≥ 0 along the (not necessarily unit) direction.</summary>
        internal static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t)
        {
            t = 0f;
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (Math.Abs(det) < 1e-12f) return false;
            float inv = 1f / det;
            Vector3 s = o - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(d, q) * inv;
            if (v < 0f || u + v > 1f) return false;
            t = Vector3.Dot(e2, q) * inv;
            return t >= 0f;
        }
    }

    /// <summary>
    /// A bounding-volume tree over a mesh's triangles in the mesh's own space, kept on the mesh
    /// and rebuilt when its geometry changes. Colliders query it through their inverse matrix.
    /// </summary>
    internal sealed class MeshTree
    {
        Vector3[] m_Verts;
        int[] m_Tris;        // 3 indices per triangle
        int[] m_Order;       // triangle numbers, grouped by leaf
        Vector3[] m_Min, m_Max;
        int[] m_Left, m_Right, m_Start, m_Count;
        int m_Nodes;
        int[] m_Stack = new int[64];

        internal static MeshTree Of(Mesh mesh)
        {
            if (mesh == null) return null;
            if (mesh.collisionTreeVersion != mesh.version || mesh.collisionTree == null)
            {
                mesh.collisionTree = Build(mesh);
                mesh.collisionTreeVersion = mesh.version;
            }
            return mesh.collisionTree.m_Nodes == 0 ? null : mesh.collisionTree;
        }

        static MeshTree Build(Mesh mesh)
        {
            MeshTree t = new MeshTree();
            Vector3[] v = mesh.vertices;
            t.m_Verts = v;
            List<int> tris = new List<int>();
            for (int s = 0; s < mesh.subMeshCount; s++)
            {
                int[] idx = mesh.RawTriangles(s);
                for (int i = 0; i + 2 < idx.Length; i += 3)
                {
                    int a = idx[i], b = idx[i + 1], c = idx[i + 2];
                    if (a < 0 || b < 0 || c < 0 || a >= v.Length || b >= v.Length || c >= v.Length) continue;
                    tris.Add(a); tris.Add(b); tris.Add(c);
                }
            }
            t.m_Tris = tris.ToArray();
            int n = t.m_Tris.Length / 3;
            if (n == 0) return t;
            t.m_Order = new int[n];
            float[] keys = new float[n];
            Vector3[] cent = new Vector3[n];
            for (int i = 0; i < n; i++)
            {
                t.m_Order[i] = i;
                cent[i] = (v[t.m_Tris[i * 3]] + v[t.m_Tris[i * 3 + 1]] + v[t.m_Tris[i * 3 + 2]]) / 3f;
            }
            int cap = Math.Max(1, 2 * n);
            t.m_Min = new Vector3[cap];
            t.m_Max = new Vector3[cap];
            t.m_Left = new int[cap];
            t.m_Right = new int[cap];
            t.m_Start = new int[cap];
            t.m_Count = new int[cap];
            t.BuildNode(0, n, cent, keys, 0);
            return t;
        }

        int BuildNode(int start, int count, Vector3[] cent, float[] keys, int level)
        {
            int node = m_Nodes++;
            Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            Vector3 max = -min;
            Vector3 cmin = min, cmax = max;
            for (int i = start; i < start + count; i++)
            {
                int tri = m_Order[i];
                for (int k = 0; k < 3; k++)
                {
                    Vector3 p = m_Verts[m_Tris[tri * 3 + k]];
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                }
                cmin = Vector3.Min(cmin, cent[tri]);
                cmax = Vector3.Max(cmax, cent[tri]);
            }
            m_Min[node] = min;
            m_Max[node] = max;
            if (count <= 4 || level > 40)
            {
                m_Left[node] = -1;
                m_Right[node] = -1;
                m_Start[node] = start;
                m_Count[node] = count;
                return node;
            }
            Vector3 ext = cmax - cmin;
            int axis = ext.x >= ext.y && ext.x >= ext.z ? 0 : ext.y >= ext.z ? 1 : 2;
            for (int i = start; i < start + count; i++)
            {
                Vector3 c = cent[m_Order[i]];
                keys[i] = axis == 0 ? c.x : axis == 1 ? c.y : c.z;
            }
            Array.Sort(keys, m_Order, start, count);
            int half = count / 2;
            m_Count[node] = 0;
            m_Start[node] = start;
            int left = BuildNode(start, half, cent, keys, level + 1);
            int right = BuildNode(start + half, count - half, cent, keys, level + 1);
            m_Left[node] = left;
            m_Right[node] = right;
            return node;
        }

        int[] Stack(int need)
        {
            if (m_Stack.Length < need) Array.Resize(ref m_Stack, need * 2);
            return m_Stack;
        }

        /// <summary>Nearest triangle hit along a ray in mesh space (t in the ray's own units).</summary>
        internal bool Raycast(Vector3 o, Vector3 d, float maxT, out float bestT, out int bestTri)
        {
            bestT = maxT;
            bestTri = -1;
            int[] stack = Stack(128);
            int sp = 0;
            stack[sp++] = 0;
            while (sp > 0)
            {
                int node = stack[--sp];
                float tEnter;
                if (!Physics.RayAabb(o, d, m_Min[node], m_Max[node], bestT, out tEnter)) continue;
                if (m_Left[node] < 0)
                {
                    int end = m_Start[node] + m_Count[node];
                    for (int i = m_Start[node]; i < end; i++)
                    {
                        int tri = m_Order[i];
                        float t;
                        if (Physics.RayTriangle(o, d, m_Verts[m_Tris[tri * 3]], m_Verts[m_Tris[tri * 3 + 1]], m_Verts[m_Tris[tri * 3 + 2]], out t) && t <= bestT)
                        {
                            bestT = t;
                            bestTri = tri;
                        }
                    }
                }
                else
                {
                    if (sp + 2 > stack.Length) stack = Stack(sp + 2);
                    stack[sp++] = m_Left[node];
                    stack[sp++] = m_Right[node];
                }
            }
            return bestTri >= 0;
        }

        /// <summary>Triangles whose box meets a world box (given the collider's inverse matrix).</summary>
        internal void Query(Matrix4x4 inv, Vector3 wMin, Vector3 wMax, List<int> result)
        {
            Vector3 c = (wMin + wMax) * 0.5f, e = (wMax - wMin) * 0.5f;
            Vector3 lc = inv.MultiplyPoint3x4(c);
            Vector3 le = new Vector3(
                Math.Abs(inv.m00) * e.x + Math.Abs(inv.m01) * e.y + Math.Abs(inv.m02) * e.z,
                Math.Abs(inv.m10) * e.x + Math.Abs(inv.m11) * e.y + Math.Abs(inv.m12) * e.z,
                Math.Abs(inv.m20) * e.x + Math.Abs(inv.m21) * e.y + Math.Abs(inv.m22) * e.z);
            Vector3 qMin = lc - le, qMax = lc + le;
            int[] stack = Stack(128);
            int sp = 0;
            stack[sp++] = 0;
            while (sp > 0)
            {
                int node = stack[--sp];
                Vector3 mn = m_Min[node], mx = m_Max[node];
                if (mn.x > qMax.x || mx.x < qMin.x || mn.y > qMax.y || mx.y < qMin.y || mn.z > qMax.z || mx.z < qMin.z) continue;
                if (m_Left[node] < 0)
                {
                    int end = m_Start[node] + m_Count[node];
                    for (int i = m_Start[node]; i < end; i++)
                    {
                        int tri = m_Order[i];
                        Vector3 a = m_Verts[m_Tris[tri * 3]], b = m_Verts[m_Tris[tri * 3 + 1]], cc = m_Verts[m_Tris[tri * 3 + 2]];
                        if (Math.Min(a.x, Math.Min(b.x, cc.x)) > qMax.x || Math.Max(a.x, Math.Max(b.x, cc.x)) < qMin.x) continue;
                        if (Math.Min(a.y, Math.Min(b.y, cc.y)) > qMax.y || Math.Max(a.y, Math.Max(b.y, cc.y)) < qMin.y) continue;
                        if (Math.Min(a.z, Math.Min(b.z, cc.z)) > qMax.z || Math.Max(a.z, Math.Max(b.z, cc.z)) < qMin.z) continue;
                        result.Add(tri);
                    }
                }
                else
                {
                    if (sp + 2 > stack.Length) stack = Stack(sp + 2);
                    stack[sp++] = m_Left[node];
                    stack[sp++] = m_Right[node];
                }
            }
        }

        internal void WorldTriangle(int tri, ref Matrix4x4 m, out Vector3 a, out Vector3 b, out Vector3 c)
        {
            a = m.MultiplyPoint3x4(m_Verts[m_Tris[tri * 3]]);
            b = m.MultiplyPoint3x4(m_Verts[m_Tris[tri * 3 + 1]]);
            c = m.MultiplyPoint3x4(m_Verts[m_Tris[tri * 3 + 2]]);
        }

        /// <summary>The triangle's face normal in mesh space (not normalised).</summary>
        internal Vector3 Normal(int tri)
        {
            Vector3 a = m_Verts[m_Tris[tri * 3]], b = m_Verts[m_Tris[tri * 3 + 1]], c = m_Verts[m_Tris[tri * 3 + 2]];
            return Vector3.Cross(b - a, c - a);
        }
    }
}

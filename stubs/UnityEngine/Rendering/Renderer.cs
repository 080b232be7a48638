// Stand-in for UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer and TrailRenderer (Unity engine):
// materials (with Unity's per-renderer copy on `material`), enabled state and world bounds; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        private readonly List<Material> m_OwnedMaterials = new List<Material>();

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        /// <summary>As Unity: the first read replaces the shared material by a copy that this renderer owns.</summary>
        public Material material
        {
            get { return m_Materials.Length > 0 ? OwnedMaterialAt(0) : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) OwnedMaterialAt(i);
                return (Material[])m_Materials.Clone();
            }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>The world-space box of what the renderer draws.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        private Material OwnedMaterialAt(int index)
        {
            Material shared = m_Materials[index];
            if (IsNull(shared) || m_OwnedMaterials.Contains(shared)) return shared;
            var copy = new Material(shared);
            copy.name = shared.name + " (Instance)";
            m_OwnedMaterials.Add(copy);
            m_Materials[index] = copy;
            return copy;
        }

        /// <summary>The world-space box around a box given in the space of a transform.</summary>
        internal static Bounds LocalToWorld(Transform space, Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            var world = new Bounds(space.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                world.Encapsulate(space.TransformPoint(corner));
            }
            return world;
        }
    }

    public class MeshRenderer : Renderer
    {
        /// <summary>The bounds of the MeshFilter's mesh, in world space.</summary>
        public override Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                return mesh != null ? LocalToWorld(transform, mesh.bounds) : base.bounds;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Transform[] m_Bones = new Transform[0];
        [SerializeField] private Bounds m_LocalBounds;

        public Transform[] bones
        {
            get { return (Transform[])m_Bones.Clone(); }
            set { m_Bones = value == null ? new Transform[0] : (Transform[])value.Clone(); }
        }

        public Bounds localBounds
        {
            get { return m_LocalBounds; }
            set { m_LocalBounds = value; }
        }

        /// <summary>The local bounds in world space.</summary>
        public override Bounds bounds => LocalToWorld(transform, m_LocalBounds);
    }

    public class TrailRenderer : Renderer
    {
        [SerializeField] private float m_Time = 5f;

        public float time
        {
            get { return m_Time; }
            set { m_Time = value; }
        }

        /// <summary>Removes the trail's points; no points are kept here.</summary>
        public void Clear() { }
    }
}

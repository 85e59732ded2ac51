using System.Collections.Generic;
using System.IO;
using UnityEngine;
using static Port;

/// <summary>
/// Replaces a cloned boombox prefab's look with the cassette model and skins.
/// </summary>
internal static class Models
{
    // One part of the cassette model: its part name, the material slot the mesh is drawn
    // with, and the Unity mesh.
    private sealed class CassetteMeshPart
    {
        public string Name;
        public int MatSlot;
        public Mesh Mesh;
    }

    // Decoded once per session and shared by every box.
    private static List<CassetteMeshPart> cachedCassetteParts;

    /// <summary>
    /// Files are read from the Models folder beside the plugin.
    /// </summary>
    private static byte[] ReadModelFile(string name) =>
        File.ReadAllBytes(Path.Combine(Folder, "Models", name));

    // Decode the cassette model into freshly created Unity meshes, once per session.
    private static List<CassetteMeshPart> LoadCassetteParts()
    {
        if (cachedCassetteParts != null) return cachedCassetteParts;
        byte[] buf = ReadModelFile("cassette_model.bin");
        if (buf == null || buf.Length == 0) return null;
        var parts = new List<CassetteMeshPart>();
        using (var ms = new MemoryStream(buf))
        using (var br = new BinaryReader(ms))
        {
            // File layout: a part count, then for each part a name, a material slot, a vertex
            // count, and per vertex position, normal and uv floats, followed by an index count and
            // the indices.
            int count = br.ReadInt32();
            for (int p = 0; p < count; p++)
            {
                string name = br.ReadString();
                int matSlot = br.ReadInt32();
                int vc = br.ReadInt32();
                var verts = new Vector3[vc]; var nrms = new Vector3[vc]; var uvs = new Vector2[vc];
                for (int i = 0; i < vc; i++)
                {
                    verts[i] = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                    nrms[i]  = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                    uvs[i]   = new Vector2(br.ReadSingle(), br.ReadSingle());
                }
                int idxCount = br.ReadInt32();
                var idx = new int[idxCount];
                for (int i = 0; i < idxCount; i++) idx[i] = br.ReadInt32();
                // Indices are read as triangles, so their count must be a multiple of three, and
                // with the default 16-bit index format a part holds at most 65,535 vertices.
                var mesh = new Mesh { name = "Cassette_" + name, vertices = verts, normals = nrms, uv = uvs, triangles = idx };
                mesh.RecalculateBounds();
                // The meshes live in the session-wide cache and are shared by every box, so they
                // must outlive scene loads.
                Object.DontDestroyOnLoad(mesh);
                parts.Add(new CassetteMeshPart { Name = name, MatSlot = matSlot, Mesh = mesh });
            }
        }
        cachedCassetteParts = parts;
        return cachedCassetteParts;
    }

    // Load a .png shipped beside the plugin as a Texture2D. Linear mode is for numeric
    // maps like the normal map.
    internal static Texture2D LoadModelTexture(string fileName, bool smoothFilter = false, bool isNormal = false)
    {
        var buf = ReadModelFile(fileName);
        if (buf == null || buf.Length == 0) return null;
        // The 2x2 size is replaced by LoadImage. Linear mode skips sRGB conversion for numeric
        // data.
        var tex = new Texture2D(2, 2, TextureFormat.RGBA32, mipChain: false, linear: isNormal);
        tex.filterMode = smoothFilter ? FilterMode.Bilinear : FilterMode.Point;
        tex.wrapMode = TextureWrapMode.Clamp;
        if (!tex.LoadImage(buf)) return null;
        Object.DontDestroyOnLoad(tex);
        return tex;
    }

    // Give the box a visible body (a copy of the cassette model, see LoadCassetteParts),
    // a collider and an inventory icon.
    internal static void Apply(BoomboxItem box, string skin)
    {
        var go = box.gameObject;
        go.hideFlags = HideFlags.None;
        go.transform.localScale = Vector3.one;

        // Every vanilla renderer and collider goes; the first renderer's material is kept
        // as a template for the skinned materials below.
        var vanilla = go.GetComponentsInChildren<MeshRenderer>(true);
        // The template material is read before the renderers are destroyed; the prefab must have
        // at least one MeshRenderer.
        Material cassette = vanilla[0].sharedMaterial;
        // Removed immediately so the clone holds only the renderers and collider built below.
        foreach (var mr in vanilla) Object.DestroyImmediate(mr);
        foreach (var collider in go.GetComponentsInChildren<Collider>(true)) Object.DestroyImmediate(collider);

        // Four skinned variants of the template, one per model material slot: case, face,
        // cyl1 and cyl2. The case also gets an emissive glow map.
        var skins = new List<Material>();
        // List order is the model's material slot number, so MatSlot must be 0 to 3.
        foreach (var slot in new[] { "case", "face", "cyl1", "cyl2" })
        {
            var mat = new Material(cassette);
            var color = LoadModelTexture(skin + "_" + slot + ".png", true);
            // Whichever of these shader properties exists receives the texture.
            foreach (var name in new[] { "_BaseColorMap", "_BaseMap", "_MainTex" })
                if (mat.HasProperty(name)) mat.SetTexture(name, color);
            // White keeps the texture untinted.
            if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", Color.white);
            if (slot == "case" && mat.HasProperty("_EmissiveColorMap"))
            {
                mat.SetTexture("_EmissiveColorMap", LoadModelTexture(skin + "_glow.png", true));
                mat.SetColor("_EmissiveColor", Color.white * 0.4f);
                mat.EnableKeyword("_EMISSIVE_COLOR_MAP");
            }
            skins.Add(mat);
        }

        // Build the visible parts from the model. Some parts are raised slightly so they
        // do not z-fight with the body.
        const float toProp = 0.4368f;

        Bounds? combined = null;
        foreach (var src in LoadCassetteParts())
        {
            var child = new GameObject(src.Name);
            child.transform.SetParent(go.transform, false);
            child.transform.localScale = Vector3.one * toProp;
            float dz = src.Name == "plane_1" ? 0.005f
                : src.Name.StartsWith("cylinder") || src.Name == "plane" ? 0.006f
                : 0f;
            child.transform.localPosition = Vector3.up * (toProp * dz);

            child.AddComponent<MeshFilter>().sharedMesh = src.Mesh;
            var mr = child.AddComponent<MeshRenderer>();
            mr.sharedMaterial = skins[src.MatSlot];
            // The part named "cube" becomes the box's main renderer.
            if (src.Name == "cube") box.mainObjectRenderer = mr;

            // Keep bounds for the collider, once all parts are spawned.
            foreach (var n in src.Mesh.vertices)
            {
                // Same scale and offset as the child, with no rotation, so the bounds are in box
                // space.
                var p = n * toProp + child.transform.localPosition;
                Bounds curBounds = combined is Bounds c ? c : new Bounds(p, Vector3.zero);
                curBounds.Encapsulate(p);
                combined = curBounds;
            }
        }

        // Collider hugging the built body.
        var col = go.AddComponent<BoxCollider>();
        // The model must contain at least one vertex.
        var bounds = combined.Value;
        col.center = bounds.center;
        col.size = bounds.size;
        box.propColliders = new Collider[] { col };
        // Lifts the item so its lowest point rests on the surface; a min.y of -0.03 gives 0.03.
        box.itemProperties.verticalOffset = -bounds.min.y;
        box.itemProperties.restingRotation = Vector3.zero;

        // Inventory icon.
        var tex = LoadModelTexture(skin + "_icon.png", true);
        box.itemProperties.itemIcon = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f);
    }
}

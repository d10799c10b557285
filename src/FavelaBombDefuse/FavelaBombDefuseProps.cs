/*
 * Builds the static set dressing for the level once the world is built: rooftop water tanks,
 * utility poles with sagging wires, street clutter, clothes, tents and shipping containers. Build
 * reseeds the random generator, then each builder calls Stamp, which files a mesh and its
 * transform under a material key in buckets instead of making objects. Flush runs last and merges
 * every bucket into one mesh and renderer per key, using MatFor to pick the material. Wires are
 * the exception: they become separate LineRenderer objects under their own child.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FavelaBombDefuse
{
    [DisallowMultipleComponent]
    public class FavelaBombDefuseProps : MonoBehaviour
    {
        /// <summary>
        /// Found on a parent (or this object) in Awake or Build when left unassigned; Build reads
        /// its built flag, Materials, roofs and both sites.
        /// </summary>
        public FavelaBombDefuseWorld world;
        /// <summary>
        /// Child that holds everything Build creates; it is destroyed and replaced on each build
        /// that gets past the world check.
        /// </summary>
        public Transform builtRoot;
        /// <summary>
        /// Counts every Stamp call of the last build, so one multi-part tank counts once.
        /// </summary>
        public int instanceCount;
        public bool built;

        /// <summary>
        /// Maps a material key to the instances waiting to be merged; emptied at the start of each
        /// build and read only by Flush.
        /// </summary>
        Dictionary<string, List<CombineInstance>> buckets = new Dictionary<string, List<CombineInstance>>();
        /// <summary>
        /// World materials plus the flat colours made here, looked up by key in MatFor.
        /// </summary>
        Dictionary<string, Material> mats = new Dictionary<string, Material>();
        FavelaBombDefuseTextures.Rng rng;

        static readonly Color[] ClothColours =
        {
            FavelaBombDefuseConfig.Hex("e8e4dc"),
            FavelaBombDefuseConfig.Hex("d94f5c"),
            FavelaBombDefuseConfig.Hex("3f7fd0"),
            FavelaBombDefuseConfig.Hex("f2c14e"),
            FavelaBombDefuseConfig.Hex("6fbf73"),
            FavelaBombDefuseConfig.Hex("c46fc0"),
        };

        static readonly Color[] TentColours =
        {
            FavelaBombDefuseConfig.Hex("2f6fb0"),
            FavelaBombDefuseConfig.Hex("d8d2c4"),
            FavelaBombDefuseConfig.Hex("c94f3d"),
        };

        static readonly Color[] BarrelColours =
        {
            FavelaBombDefuseConfig.Hex("3f6fa8"),
            FavelaBombDefuseConfig.Hex("9c5a3c"),
            FavelaBombDefuseConfig.Hex("6b6f72"),
        };

        /// <summary>
        /// Street centre lines as polylines of (x, z) points in world units; poles and clutter are
        /// spaced along each consecutive pair.
        /// </summary>
        static readonly Vector2[][] Streets =
        {
            new Vector2[] { new Vector2(-28.3f, -47f), new Vector2(-28.3f, -24f), new Vector2(-28.3f, -18f), new Vector2(-22.8f, -3f) },
            new Vector2[] { new Vector2(28.3f, -47f), new Vector2(28.3f, -24f), new Vector2(28.3f, -18f), new Vector2(24f, -13f) },
            new Vector2[] { new Vector2(0f, -48f), new Vector2(0f, -22f), new Vector2(0f, -18f), new Vector2(0f, -8f), new Vector2(0f, 10f) },
            new Vector2[] { new Vector2(-27f, -33.2f), new Vector2(0f, -33.2f), new Vector2(27f, -33.2f) },
        };

        void Awake()
        {
            if (world == null)
            {
                // GetComponentInParent also checks this GameObject itself before walking up.
                world = GetComponentInParent<FavelaBombDefuseWorld>();
            }
        }

        public void Build()
        {
            // Setting built first makes repeated calls no-ops.
            if (built)
            {
                return;
            }

            built = true;
            if (world == null)
            {
                world = GetComponentInParent<FavelaBombDefuseWorld>();
            }

            if (world == null || !world.built)
            {
                Debug.LogWarning("[FavelaBombDefuse] props skipped: world is not built yet.");
                return;
            }

            // Reseeded with the same constant each build; BuildTanks and BuildStreetClutter draw
            // from it in that order, so moving either call changes both layouts.
            rng = new FavelaBombDefuseTextures.Rng(0xBEEF21u);
            buckets.Clear();
            instanceCount = 0;
            if (builtRoot != null)
            {
                // Object.Destroy takes effect at the end of the frame, so the old hierarchy is
                // still present while the new one is built.
                Object.Destroy(builtRoot.gameObject);
            }

            builtRoot = new GameObject("Props").transform;
            builtRoot.SetParent(transform, false);
            BuildExtraMaterials();
            BuildTanks();
            BuildPolesAndWires();
            BuildStreetClutter();
            BuildTents();
            BuildContainers();
            // Must run after every builder, since Stamp only records instances and nothing is
            // visible until the buckets are merged.
            Flush();
            Debug.Log("[FavelaBombDefuse] props built: " + instanceCount + " instances across " + buckets.Count + " material groups");
        }

        void BuildExtraMaterials()
        {
            mats.Clear();
            // Copies references, so the world's materials are shared rather than cloned; any key
            // added below with the same name replaces the world entry here only.
            foreach (KeyValuePair<string, Material> kv in world.Materials)
            {
                mats[kv.Key] = kv.Value;
            }

            Shader shader = Shader.Find("Standard");
            if (shader == null)
            {
                // The legacy diffuse shader has no gloss or metallic inputs, which is why AddFlat
                // checks each property before setting it.
                shader = Shader.Find("Legacy Shaders/Diffuse");
            }

            AddFlat("clothA", ClothColours[0], shader, 0.05f);
            AddFlat("clothB", ClothColours[1], shader, 0.05f);
            AddFlat("clothC", ClothColours[2], shader, 0.05f);
            AddFlat("clothD", ClothColours[3], shader, 0.05f);
            AddFlat("clothE", ClothColours[4], shader, 0.05f);
            AddFlat("tentA", TentColours[0], shader, 0.10f);
            AddFlat("tentB", TentColours[1], shader, 0.10f);
            AddFlat("barrelA", BarrelColours[0], shader, 0.35f);
            AddFlat("barrelB", BarrelColours[1], shader, 0.20f);
            AddFlat("bucketBlue", FavelaBombDefuseConfig.Hex("2f6fb0"), shader, 0.30f);
        }

        void AddFlat(string key, Color c, Shader shader, float metallic)
        {
            // With no shader found the key is never added and MatFor falls back to concrete for
            // it.
            if (shader == null)
            {
                return;
            }

            Material m = new Material(shader);
            m.name = "FavelaBombDefuse_" + key;
            m.color = c;
            if (m.HasProperty("_Color"))
            {
                m.SetColor("_Color", c);
            }

            if (m.HasProperty("_Glossiness"))
            {
                m.SetFloat("_Glossiness", 0.24f);
            }

            if (m.HasProperty("_Metallic"))
            {
                m.SetFloat("_Metallic", metallic);
            }

            mats[key] = m;
        }

        /// <summary>
        /// Returns the material for a bucket key, falling back to the "concrete" entry when the key
        /// is absent or its material was destroyed; if "concrete" is also absent the dictionary
        /// indexer throws KeyNotFoundException.
        /// </summary>
        Material MatFor(string key)
        {
            Material m;
            if (mats.TryGetValue(key, out m) && m != null)
            {
                return m;
            }

            return mats["concrete"];
        }

        // ---- batching ----------------------------------------------------------------------

        void Stamp(string matKey, Mesh mesh, Vector3 pos, Quaternion rot, Vector3 scale)
        {
            // Creates the bucket on first use of a key, so a bucket exists only for keys that were
            // actually stamped.
            List<CombineInstance> list;
            if (!buckets.TryGetValue(matKey, out list))
            {
                list = new List<CombineInstance>();
                buckets[matKey] = list;
            }

            CombineInstance ci = new CombineInstance();
            ci.mesh = mesh;
            ci.transform = Matrix4x4.TRS(pos, rot, scale);
            // Identity lightmap scale and offset, so lightmap UVs pass through the merge
            // unchanged.
            ci.lightmapScaleOffset = new Vector4(1f, 1f, 0f, 0f);
            list.Add(ci);
            instanceCount++;
        }

        void Flush()
        {
            Transform mergedRoot = new GameObject("PropMeshes").transform;
            mergedRoot.SetParent(builtRoot, false);
            foreach (KeyValuePair<string, List<CombineInstance>> kv in buckets)
            {
                if (kv.Value.Count == 0)
                {
                    continue;
                }

                Mesh merged = new Mesh();
                merged.name = "props-" + kv.Key;
                // 32-bit indices let one merged bucket exceed 65,535 vertices; with 16-bit indices
                // a bucket of many barrels or poles could overflow.
                merged.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                // mergeSubMeshes true and useMatrices true: all instances collapse into a single
                // submesh baked into world-relative positions, so one material per GameObject is
                // enough.
                merged.CombineMeshes(kv.Value.ToArray(), true, true);
                merged.RecalculateBounds();

                GameObject go = new GameObject("props-" + kv.Key);
                go.transform.SetParent(mergedRoot, false);
                go.isStatic = true;
                MeshFilter mf = go.AddComponent<MeshFilter>();
                mf.sharedMesh = merged;
                MeshRenderer mr = go.AddComponent<MeshRenderer>();
                // Bucket keys double as material keys, so a stamp under an unknown key renders
                // with concrete.
                mr.sharedMaterial = MatFor(kv.Key);
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                mr.receiveShadows = true;
            }
        }

        // ---- content ------------------------------------------------------------------------

        void BuildTanks()
        {
            Mesh tank = TankMesh();
            // A null roof array leaves the world without tanks but the rest of the build
            // continues.
            FavelaRoof[] roofs = world.roofs;
            if (roofs == null)
            {
                return;
            }

            int placed = 0;
            // Stops after 34 tanks or when roofs run out; each roof whose draw exceeds 0.72 is
            // skipped, but the draw is still consumed.
            for (int ri = 0; ri < roofs.Length && placed < 34; ri++)
            {
                if (rng.Next() > 0.72f)
                {
                    continue;
                }

                FavelaRoof roof = roofs[ri];
                // Jitter is up to 0.32 of the roof's w and d either side of its centre; a roof
                // with w = 10 gives an x offset within ±3.2.
                float jx = rng.Range(-roof.w * 0.32f, roof.w * 0.32f);
                float jz = rng.Range(-roof.d * 0.32f, roof.d * 0.32f);
                float s = rng.Range(0.85f, 1.15f);
                Vector3 p = roof.center + new Vector3(jx, 0f, jz);
                Stamp("metalSheet", tank, p, Quaternion.Euler(0f, rng.Range(0f, 360f), 0f), new Vector3(s, s, s));
                placed++;
            }
        }

        void BuildPolesAndWires()
        {
            Mesh pole = PoleMesh();
            Mesh arm = ArmMesh();
            Transform wiresRoot = new GameObject("Wires").transform;
            wiresRoot.SetParent(builtRoot, false);
            List<Vector3> conductors = new List<Vector3>();
            for (int s = 0; s < Streets.Length; s++)
            {
                Vector2[] path = Streets[s];
                // Conductors are capped at 16; with the current street table the poles come to 3 +
                // 3 + 5 + 4 = 15, so the cap is not reached.
                for (int i = 0; i < path.Length - 1 && conductors.Count < 16; i++)
                {
                    Vector2 a = path[i];
                    Vector2 b = path[i + 1];
                    float len = Vector2.Distance(a, b);
                    // About one pole per 16 units, at least one per segment; the first segment
                    // from z = -47 to -24 is 23 long, 23 / 16 rounds to 1, giving one pole at t =
                    // 0.5, z = -35.5.
                    int seg = Mathf.Max(1, Mathf.RoundToInt(len / 16f));
                    for (int k = 0; k < seg && conductors.Count < 16; k++)
                    {
                        float t = (k + 0.5f) / seg;
                        Vector2 p = Vector2.Lerp(a, b, t);
                        float y = GroundAt(p, 0f);
                        Vector3 at = new Vector3(p.x, y, p.y);
                        Stamp("wood", pole, at, Quaternion.identity, Vector3.one);
                        // The pole mesh spans 0 to 5.8 above its base, so the arm sits near the
                        // top and the conductor point 0.2 above the arm.
                        Stamp("wood", arm, at + new Vector3(0f, 5.4f, 0f), Quaternion.identity, Vector3.one);
                        conductors.Add(at + new Vector3(0f, 5.6f, 0f));
                    }
                }
            }

            // Joins conductors in list order, so the last pole of one street is wired to the first
            // pole of the next street as well.
            for (int i = 0; i < conductors.Count - 1; i++)
            {
                AddWire(wiresRoot, conductors[i], conductors[i + 1], 0.9f);
            }
        }

        /// <summary>
        /// Draws one wire as a 12-point polyline in world space, lowered by a half sine wave of
        /// depth sag between a and b.
        /// </summary>
        void AddWire(Transform parent, Vector3 a, Vector3 b, float sag)
        {
            GameObject go = new GameObject("wire");
            go.transform.SetParent(parent, false);
            LineRenderer lr = go.AddComponent<LineRenderer>();
            lr.useWorldSpace = true;
            lr.positionCount = 12;
            lr.startWidth = 0.05f;
            lr.endWidth = 0.05f;
            lr.numCapVertices = 0;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;
            // Each wire gets its own new material; if Unlit/Color is missing the renderer keeps
            // its default material.
            Shader shader = Shader.Find("Unlit/Color");
            if (shader != null)
            {
                Material m = new Material(shader);
                m.name = "FavelaBombDefuse_wire";
                m.color = new Color(0.08f, 0.08f, 0.09f, 1f);
                if (m.HasProperty("_Color")) m.SetColor("_Color", new Color(0.08f, 0.08f, 0.09f, 1f));
                lr.material = m;
            }
            for (int i = 0; i < 12; i++)
            {
                // Twelve points give eleven steps with no exact midpoint; the lowest points are i
                // = 5 and 6, where sin(5π/11) ≈ 0.99 drops them about 0.89 for sag 0.9.
                float t = i / 11f;
                Vector3 p = Vector3.Lerp(a, b, t);
                p.y -= Mathf.Sin(t * Mathf.PI) * sag;
                lr.SetPosition(i, p);
            }
        }

        void BuildStreetClutter()
        {
            Mesh barrel = CylinderMesh(0.34f, 0.9f, 12);
            Mesh crate = BoxMesh(0.8f, 0.8f, 0.8f);
            Mesh tyre = CylinderMesh(0.36f, 0.22f, 12);
            Mesh bucket = BoxMesh(0.5f, 0.45f, 0.5f);
            for (int s = 0; s < Streets.Length; s++)
            {
                Vector2[] path = Streets[s];
                for (int i = 0; i < path.Length - 1; i++)
                {
                    Vector2 a = path[i];
                    Vector2 b = path[i + 1];
                    float len = Vector2.Distance(a, b);
                    // About one item per 7 units; a 23-unit segment gives 3 slots at t = 1/6, 1/2
                    // and 5/6.
                    int seg = Mathf.Max(1, Mathf.RoundToInt(len / 7f));
                    for (int k = 0; k < seg; k++)
                    {
                        float t = (k + 0.5f) / seg;
                        Vector2 p = Vector2.Lerp(a, b, t);
                        Vector2 dir = (b - a).normalized;
                        // Left-hand perpendicular of the travel direction, 1.4 to 2.6 units out;
                        // for a street heading +z the offset points toward -x.
                        Vector2 side = new Vector2(-dir.y, dir.x) * rng.Range(1.4f, 2.6f);
                        Vector2 q = p + side;
                        // Slots within 4.5 of either site's radius are dropped after the side
                        // offset was drawn, so the remaining draws depend on where the sites are.
                        if (!ClearOfSites(q, 4.5f))
                        {
                            continue;
                        }

                        float y = GroundAt(q, 0.02f);
                        // One draw picks the item: below 0.34 a barrel, below 0.66 a crate, below
                        // 0.85 a tyre, otherwise a bucket.
                        float pick = rng.Next();
                        if (pick < 0.34f)
                        {
                            // The barrel is 0.9 tall and centred on its origin, so lifting by half
                            // its height stands it on the ground.
                            Stamp("barrelA", barrel, new Vector3(q.x, y + 0.45f, q.y), Quaternion.Euler(0f, rng.Range(0f, 360f), 0f), Vector3.one);
                        }
                        else if (pick < 0.66f)
                        {
                            float yaw = rng.Range(-18f, 18f);
                            Stamp("wood", crate, new Vector3(q.x, y + 0.4f, q.y), Quaternion.Euler(0f, yaw, 0f), Vector3.one);
                        }
                        else if (pick < 0.85f)
                        {
                            // The 90° pitch turns the cylinder's axis horizontal so the tyre
                            // stands on its rim; yaw then spins it about the vertical.
                            Stamp("concrete", tyre, new Vector3(q.x, y + 0.11f, q.y), Quaternion.Euler(90f, rng.Range(0f, 360f), 0f), Vector3.one);
                        }
                        else
                        {
                            Stamp("bucketBlue", bucket, new Vector3(q.x, y + 0.22f, q.y), Quaternion.Euler(0f, rng.Range(0f, 360f), 0f), new Vector3(0.7f, 0.7f, 0.7f));
                        }
                    }
                }
            }

            // clothes hung on an improvised line
            for (int i = 0; i < 7; i++)
            {
                // Seven lines from z = -40 to z = 14 in steps of 9, each crossing x = 0 from -1.4
                // to 1.4.
                float z = -40f + i * 9f;
                // GroundAt returns the terrace top + 2.4, the line's height above the ground.
                float y = GroundAt(new Vector2(0f, z), 2.4f);
                Vector3 a = new Vector3(-1.4f, y, z);
                Vector3 b = new Vector3(1.4f, y - 0.2f, z);
                string clothKey = i % 2 == 0 ? "clothA" : "clothC";
                // The garment hangs 0.4 below the line's midpoint, which is itself 0.1 below y
                // because end b is 0.2 lower; keys alternate clothA and clothC.
                Stamp(clothKey, BoxMesh(0.50f, 0.7f, 0.02f), (a + b) * 0.5f + new Vector3(0f, -0.4f, 0f), Quaternion.identity, Vector3.one);
            }
        }

        void BuildTents()
        {
            Mesh tent = TentMesh();
            // Site B's radius and centre are read directly, so the world is expected to have set
            // siteB before props are built.
            FavelaSite siteB = world.siteB;
            for (int i = 0; i < 4; i++)
            {
                // Four tents at quarter turns starting from 0.4 rad, each 2.2 beyond site B's
                // radius; center.z feeds the second component because p stores (x, z).
                float a = i * Mathf.PI * 0.5f + 0.4f;
                float r = siteB.radius + 2.2f;
                Vector2 p = new Vector2(siteB.center.x + Mathf.Cos(a) * r, siteB.center.z + Mathf.Sin(a) * r);
                float y = GroundAt(p, 0f);
                // The yaw adds 90° to the angle around the site, turning each tent about the
                // vertical according to where it stands on the circle.
                Stamp(i % 2 == 0 ? "tentA" : "tentB", tent, new Vector3(p.x, y, p.y), Quaternion.Euler(0f, a * Mathf.Rad2Deg + 90f, 0f), Vector3.one);
            }
        }

        void BuildContainers()
        {
            // One container size for all spots; lifting by 1.18, about half of the 2.35 height,
            // rests it on the ground.
            Mesh box = BoxMesh(4.4f, 2.35f, 2.3f);
            Vector3[] spots =
            {
                new Vector3(20.5f, 0f, -44f),
                new Vector3(25.5f, 0f, -44f),
                new Vector3(-21.5f, 0f, -40f),
                new Vector3(30.5f, 0f, -30f),
            };
            for (int i = 0; i < spots.Length; i++)
            {
                Vector3 s = spots[i];
                float y = GroundAt(new Vector2(s.x, s.z), 0f);
                // Yaws step 0°, 23°, 46°, 69°; even spots use metalSheet and odd spots barrelA.
                Stamp(i % 2 == 0 ? "metalSheet" : "barrelA", box, new Vector3(s.x, y + 1.18f, s.z), Quaternion.Euler(0f, i * 23f, 0f), Vector3.one);
            }
        }

        /// <summary>
        /// False when the point lies inside either site's radius plus pad, measured with the
        /// config's flat distance from a y = 0 point.
        /// </summary>
        bool ClearOfSites(Vector2 xz, float pad)
        {
            Vector3 p = new Vector3(xz.x, 0f, xz.y);
            if (FavelaBombDefuseConfig.FlatDistance(p, world.siteA.center) < world.siteA.radius + pad)
            {
                return false;
            }

            if (FavelaBombDefuseConfig.FlatDistance(p, world.siteB.center) < world.siteB.radius + pad)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the height of the highest terrace whose z range contains the point, or 0 when
        /// none does, plus offset.
        /// </summary>
        float GroundAt(Vector2 xz, float offset)
        {
            float top = 0f;
            foreach (FavelaTerrace terrace in FavelaBombDefuseConfig.Terraces)
            {
                // Terrace ranges are stored in a design z that is the negation of world z, so
                // world z = -40 is tested as 40.
                float designZ = -xz.y;
                if (designZ >= terrace.zMin && designZ <= terrace.zMax && terrace.y > top)
                {
                    top = terrace.y;
                }
            }

            return top + offset;
        }

        // ---- mesh: building blocks ------------------------------------------------------------

        static Mesh TankMesh()
        {
            // Parts in local space with the base at 0: legs span 0.05 to 0.65, the platform 0.64
            // to 0.76, and the cylinder 0.725 to 1.975.
            List<Mesh> meshes = new List<Mesh>();
            meshes.Add(CylinderMesh(0.85f, 1.25f, 14));
            meshes.Add(BoxMesh(1.9f, 0.12f, 1.9f));
            meshes.Add(BoxMesh(0.16f, 0.6f, 0.16f));
            meshes.Add(BoxMesh(0.16f, 0.6f, 0.16f));
            meshes.Add(BoxMesh(0.16f, 0.6f, 0.16f));
            meshes.Add(BoxMesh(0.16f, 0.6f, 0.16f));
            Vector3[] offsets =
            {
                new Vector3(0f, 1.35f, 0f),
                new Vector3(0f, 0.7f, 0f),
                new Vector3(0.7f, 0.35f, 0.7f),
                new Vector3(-0.7f, 0.35f, 0.7f),
                new Vector3(0.7f, 0.35f, -0.7f),
                new Vector3(-0.7f, 0.35f, -0.7f),
            };
            return Combine(meshes, offsets);
        }

        static Mesh PoleMesh()
        {
            List<Mesh> meshes = new List<Mesh>();
            // Raised by half its 5.8 height so the pole's base is at the stamp position.
            meshes.Add(BoxMesh(0.24f, 5.8f, 0.24f));
            return Combine(meshes, new Vector3[] { new Vector3(0f, 2.9f, 0f) });
        }

        static Mesh ArmMesh()
        {
            List<Mesh> meshes = new List<Mesh>();
            meshes.Add(BoxMesh(2.0f, 0.12f, 0.12f));
            return Combine(meshes, new Vector3[] { Vector3.zero });
        }

        static Mesh TentMesh()
        {
            // Canopy at 2.2 on four 2.1-tall posts placed 1.5 and 1.1 from the centre, just inside
            // the 3.4 by 2.6 canopy.
            Mesh canopy = BoxMesh(3.4f, 0.08f, 2.6f);
            List<Mesh> meshes = new List<Mesh>();
            meshes.Add(canopy);
            meshes.Add(BoxMesh(0.10f, 2.1f, 0.10f));
            meshes.Add(BoxMesh(0.10f, 2.1f, 0.10f));
            meshes.Add(BoxMesh(0.10f, 2.1f, 0.10f));
            meshes.Add(BoxMesh(0.10f, 2.1f, 0.10f));
            Vector3[] offsets =
            {
                new Vector3(0f, 2.2f, 0f),
                new Vector3(1.5f, 1.05f, 1.1f),
                new Vector3(-1.5f, 1.05f, 1.1f),
                new Vector3(1.5f, 1.05f, -1.1f),
                new Vector3(-1.5f, 1.05f, -1.1f),
            };
            return Combine(meshes, offsets);
        }

        /// <summary>
        /// Merges meshes into a new one, shifting each by the offset of the same index; meshes
        /// beyond the offsets array get no shift.
        /// </summary>
        static Mesh Combine(List<Mesh> meshes, Vector3[] offsets)
        {
            CombineInstance[] ci = new CombineInstance[meshes.Count];
            for (int i = 0; i < meshes.Count; i++)
            {
                ci[i].mesh = meshes[i];
                ci[i].transform = Matrix4x4.Translate(i < offsets.Length ? offsets[i] : Vector3.zero);
                ci[i].lightmapScaleOffset = new Vector4(1f, 1f, 0f, 0f);
            }

            Mesh merged = new Mesh();
            // Like Flush, collapses to one submesh with the offsets baked into the vertices.
            merged.CombineMeshes(ci, true, true);
            merged.RecalculateBounds();
            return merged;
        }

        /// <summary>Axis-aligned box with per-face UVs; faces sized in metres.</summary>
        static Mesh BoxMesh(float w, float h, float d)
        {
            // Four vertices per face rather than eight shared corners, so each face keeps its own
            // flat normal and its own 0–1 UV square.
            Mesh mesh = new Mesh();
            mesh.name = "prop-box";
            float hw = w * 0.5f;
            float hh = h * 0.5f;
            float hd = d * 0.5f;

            Vector3[] v = new Vector3[24];
            Vector3[] n = new Vector3[24];
            Vector2[] uv = new Vector2[24];
            int[] tris = new int[36];

            UnitFace(v, n, uv, 0, new Vector3(hw, -hh, hd), new Vector3(0f, 0f, -d), new Vector3(0f, h, 0f), new Vector3(1f, 0f, 0f));
            UnitFace(v, n, uv, 4, new Vector3(-hw, -hh, -hd), new Vector3(0f, 0f, d), new Vector3(0f, h, 0f), new Vector3(-1f, 0f, 0f));
            UnitFace(v, n, uv, 8, new Vector3(-hw, hh, -hd), new Vector3(0f, 0f, d), new Vector3(w, 0f, 0f), new Vector3(0f, 1f, 0f));
            UnitFace(v, n, uv, 12, new Vector3(-hw, -hh, -hd), new Vector3(w, 0f, 0f), new Vector3(0f, 0f, d), new Vector3(0f, -1f, 0f));
            UnitFace(v, n, uv, 16, new Vector3(-hw, -hh, hd), new Vector3(w, 0f, 0f), new Vector3(0f, h, 0f), new Vector3(0f, 0f, 1f));
            UnitFace(v, n, uv, 20, new Vector3(-hw, -hh, -hd), new Vector3(0f, h, 0f), new Vector3(w, 0f, 0f), new Vector3(0f, 0f, -1f));

            // Each face is split along the diagonal from its first to its third vertex into
            // triangles (0,1,2) and (0,2,3).
            for (int f = 0; f < 6; f++)
            {
                int vi = f * 4;
                int ti = f * 6;
                tris[ti + 0] = vi;
                tris[ti + 1] = vi + 1;
                tris[ti + 2] = vi + 2;
                tris[ti + 3] = vi;
                tris[ti + 4] = vi + 2;
                tris[ti + 5] = vi + 3;
            }

            mesh.vertices = v;
            mesh.normals = n;
            mesh.uv = uv;
            mesh.triangles = tris;
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Writes one quad at index i: corners in the order origin, +du, +du+dv, +dv, all with the
        /// same normal.
        /// </summary>
        static void UnitFace(Vector3[] v, Vector3[] n, Vector2[] uv, int i, Vector3 origin, Vector3 du, Vector3 dv, Vector3 normal)
        {
            v[i] = origin;
            v[i + 1] = origin + du;
            v[i + 2] = origin + du + dv;
            v[i + 3] = origin + dv;
            n[i] = normal;
            n[i + 1] = normal;
            n[i + 2] = normal;
            n[i + 3] = normal;
            uv[i] = new Vector2(0f, 0f);
            uv[i + 1] = new Vector2(1f, 0f);
            uv[i + 2] = new Vector2(1f, 1f);
            uv[i + 3] = new Vector2(0f, 1f);
        }

        static Mesh CylinderMesh(float radius, float height, int segments)
        {
            Mesh mesh = new Mesh();
            mesh.name = "prop-cylinder";
            // Fewer than 6 segments is raised to 6.
            int seg = Mathf.Max(6, segments);
            // Two vertices per column for seg + 1 columns, the last repeating the first so the U
            // coordinate can run to 1 at the seam, plus two cap centres; 12 segments gives 28
            // vertices.
            Vector3[] v = new Vector3[(seg + 1) * 2 + 2];
            Vector3[] n = new Vector3[v.Length];
            Vector2[] uv = new Vector2[v.Length];
            List<int> tris = new List<int>();

            for (int i = 0; i <= seg; i++)
            {
                float a = (i / (float)seg) * Mathf.PI * 2f;
                float x = Mathf.Cos(a) * radius;
                float z = Mathf.Sin(a) * radius;
                int bi = i * 2;
                v[bi] = new Vector3(x, -height * 0.5f, z);
                v[bi + 1] = new Vector3(x, height * 0.5f, z);
                Vector3 nrm = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                n[bi] = nrm;
                n[bi + 1] = nrm;
                uv[bi] = new Vector2(i / (float)seg, 0f);
                uv[bi + 1] = new Vector2(i / (float)seg, 1f);
                if (i < seg)
                {
                    // side quad
                    int a0 = i * 2;
                    // Even indices are bottom vertices and odd are top, so columns i and i + 1
                    // form the quad a0 to a0 + 3.
                    tris.Add(a0 + 0);
                    tris.Add(a0 + 1);
                    tris.Add(a0 + 2);
                    tris.Add(a0 + 2);
                    tris.Add(a0 + 1);
                    tris.Add(a0 + 3);
                }
            }

            int top = v.Length - 2;
            int bot = v.Length - 1;
            v[top] = new Vector3(0f, height * 0.5f, 0f);
            v[bot] = new Vector3(0f, -height * 0.5f, 0f);
            n[top] = Vector3.up;
            n[bot] = Vector3.down;
            uv[top] = new Vector2(0.5f, 0.5f);
            uv[bot] = new Vector2(0.5f, 0.5f);

            // Caps fan from the centre to the side ring vertices, so only the centre vertices
            // carry up and down normals; the ring vertices keep their outward side normals.
            for (int i = 0; i < seg; i++)
            {
                int ti0 = i * 2 + 1;
                int ti1 = (i + 1) * 2 + 1;
                tris.Add(top);
                tris.Add(ti1);
                tris.Add(ti0);

                int bi0 = i * 2;
                int bi1 = (i + 1) * 2;
                tris.Add(bot);
                tris.Add(bi0);
                tris.Add(bi1);
            }

            mesh.vertices = v;
            mesh.normals = n;
            mesh.uv = uv;
            mesh.triangles = tris.ToArray();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Scales vertex positions in place; normals are left as they are.
        /// </summary>
        static void ScaleMesh(Mesh mesh, Vector3 s)
        {
            Vector3[] v = mesh.vertices;
            for (int i = 0; i < v.Length; i++)
            {
                v[i] = Vector3.Scale(v[i], s);
            }

            mesh.vertices = v;
            mesh.RecalculateBounds();
        }
    }
}

/*
 * Generates a whole hillside map at runtime as merged meshes plus invisible box colliders, and
 * publishes sites, spawns, routes and roof decks for other code to read. Build runs once: it
 * resolves materials, reseeds a fixed random stream, then each Build* step appends transformed box
 * meshes to per-material buckets and axis-aligned collider records to a list. MergeMeshes then
 * collapses each bucket into one renderer, BuildColliders turns the records into BoxColliders,
 * BuildData fills the public fields, and BuildAtmosphere sets fog, ambient light, skybox and
 * lights. Layout is written in design coordinates whose z is negated on the way into Unity by
 * AddBox, BuildColliders and V. The random stream is shared by every step, so the order of calls
 * and the number of draws decide where houses, sheds and distant buildings land.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FavelaBombDefuse
{
    // Builds the whole Favela map in code: hillside terraces joined by stairs
    // and brick ramps, packed houses with roof decks, catwalks and sheds, two
    // sites (site B on a stilt deck), low cover walls and three routes.
    // Meshes are merged per material; movement is blocked by invisible
    // BoxColliders.
    //
    // World axes: x+ right, z- forward, y up.
    [DisallowMultipleComponent]
    public class FavelaBombDefuseWorld : MonoBehaviour
    {
        // ------------------------------------------------------------ fields

        public const float X_MIN = -40f;
        /// <summary>
        /// Playable rectangle in design coordinates; terraces span the full 80 m width, and the end
        /// walls are placed against Z_MAX and Z_MIN.
        /// </summary>
        public const float X_MAX = 40f;
        public const float Z_MIN = -56f;
        public const float Z_MAX = 56f;

        // Run and rise of one stair step, and the top offsets of terrace
        // ground and raised pads.
        private const float STEP_RUN = 0.34f;
        /// <summary>
        /// With a 2 m rise, a flight gets round(2 / 0.22) = 9 steps, each 0.222 m high and 0.34 m
        /// deep, so it spans 3.06 m in z.
        /// </summary>
        private const float STEP_RISE = 0.22f;
        /// <summary>
        /// Terrace ground and terrace colliders top out 0.02 above a terrace's y; the two site pads
        /// top out 0.06 above theirs, at 4.06 and 2.06.
        /// </summary>
        private const float TERRA_TOP = 0.02f;
        private const float PAD_TOP = 0.06f;

        /// <summary>
        /// Root of everything generated. Build destroys the children of any previously assigned
        /// root, then replaces this reference with a fresh "Built" child.
        /// </summary>
        public Transform builtRoot;
        /// <summary>
        /// Matched by index to FavelaBombDefuseConfig.MaterialKeys; null slots and a short array
        /// are filled from generated materials in ResolveMaterials.
        /// </summary>
        public Material[] materials;

        /// <summary>
        /// These outputs are assigned in BuildData, after all geometry is generated.
        /// </summary>
        public FavelaSite siteA;
        public FavelaSite siteB;
        public FavelaSpawn attackSpawn;
        public FavelaSpawn defendSpawn;
        public FavelaRoute[] routes;
        public FavelaRoof[] roofs;

        /// <summary>
        /// Statistics written by MergeMeshes and BuildColliders and printed by Build.
        /// </summary>
        public int colliderCount;
        public int triangleCount;
        public int drawCallEstimate;

        public Transform sun;
        /// <summary>
        /// Guard against a second build; Build sets it before doing any work.
        /// </summary>
        public bool built;

        /// <summary>
        /// Material key to material, filled by ResolveMaterials and exposed live through Materials.
        /// </summary>
        private Dictionary<string, Material> matMap = new Dictionary<string, Material>();
        /// <summary>
        /// Per material key, the world-space box meshes waiting to be merged; MergeMeshes destroys
        /// them after combining.
        /// </summary>
        private readonly Dictionary<string, List<Mesh>> buckets = new Dictionary<string, List<Mesh>>();
        /// <summary>
        /// Axis-aligned boxes in design coordinates (z not yet negated), stored with min and max
        /// corners sorted.
        /// </summary>
        private readonly List<Col> colliders = new List<Col>();
        /// <summary>
        /// Rectangles on a given terrace height that houses and sheds must not overlap; filled by
        /// SeedKeepRects.
        /// </summary>
        private readonly List<KeepRect> keep = new List<KeepRect>();
        private readonly List<FavelaRoof> roofList = new List<FavelaRoof>();
        /// <summary>
        /// Reseeded in Build with a fixed value, so every build draws the same sequence and
        /// produces the same layout.
        /// </summary>
        private FavelaBombDefuseTextures.Rng rnd;
        /// <summary>
        /// Static, so the skybox material is created once and shared by every instance and every
        /// build.
        /// </summary>
        private static Material skyboxMat;

        /// <summary>
        /// Public copies of the map bounds; BuildData reassigns them from the constants.
        /// </summary>
        public float minX = FavelaBombDefuseWorld.X_MIN;
        public float maxX = FavelaBombDefuseWorld.X_MAX;
        public float minZ = FavelaBombDefuseWorld.Z_MIN;
        public float maxZ = FavelaBombDefuseWorld.Z_MAX;

        public Dictionary<string, Material> Materials { get { return matMap; } }

        private void Awake()
        {
            // Builds automatically on wake unless built is already set.
            if (!built) Build();
        }

        // ------------------------------------------------------------ build

        public void Build()
        {
            // The flag is set before any work, so a build that stops part way is not retried by a
            // later call.
            if (built) return;
            built = true;
            // Must run before the first AddBox, because AddBox checks matMap to decide whether a
            // key falls back to "concrete".
            ResolveMaterials();
            // Adding, removing or reordering any rnd.Next call shifts every later random choice in
            // the houses, sheds and distant buildings.
            rnd = new FavelaBombDefuseTextures.Rng(0x5EED1Au);
            if (builtRoot != null) DestroyChildren(builtRoot);
            builtRoot = new GameObject("Built").transform;
            builtRoot.SetParent(transform, false);

            // Clear the shared lists so nothing from an earlier build leaks into this one.
            buckets.Clear();
            colliders.Clear();
            keep.Clear();
            roofList.Clear();

            // Geometry steps only fill buckets and collider records; merging and collider creation
            // must come after all of them. BuildAtmosphere parents the lights under builtRoot, so
            // it runs after the root is created.
            BuildTerraces();
            BuildStairsAndRamps();
            BuildHouses();
            BuildSiteA();
            BuildSiteB();
            BuildCover();
            BuildBridgesAndHills();
            MergeMeshes();
            BuildColliders();
            BuildData();
            BuildAtmosphere();
            // The site count in the message is a literal 2.
            Debug.Log(string.Format("[FavelaBombDefuse] world built: {0} colliders, {1} triangles, {2} draw calls, {3} sites",
                colliderCount, triangleCount, drawCallEstimate, 2));
        }

        /// <summary>
        /// First copies assigned materials by index, stopping at the shorter of the two arrays. If
        /// any key is still missing, it builds a full generated set and fills only the gaps.
        /// </summary>
        private void ResolveMaterials()
        {
            matMap.Clear();
            if (materials != null && materials.Length > 0)
                for (int i = 0; i < materials.Length && i < FavelaBombDefuseConfig.MaterialKeys.Length; i++)
                    if (materials[i] != null) matMap[FavelaBombDefuseConfig.MaterialKeys[i]] = materials[i];
            if (matMap.Count < FavelaBombDefuseConfig.MaterialKeys.Length)
            {
                Dictionary<string, Material> fallback = FavelaBombDefuseTextures.Build();
                for (int i = 0; i < FavelaBombDefuseConfig.MaterialKeys.Length; i++)
                {
                    string k = FavelaBombDefuseConfig.MaterialKeys[i];
                    // Keys missing from both sources stay absent; AddBox then routes those boxes
                    // to "concrete".
                    if (!matMap.ContainsKey(k) && fallback.ContainsKey(k)) matMap[k] = fallback[k];
                }
            }
        }

        private static void DestroyChildren(Transform t)
        {
            // Iterates from the last child down. Destroy is deferred to the end of the frame, so
            // the old children stay in the scene until then.
            for (int i = t.childCount - 1; i >= 0; i--) Destroy(t.GetChild(i).gameObject);
        }

        /// <summary>
        /// Returns the mapped material, otherwise the "concrete" material, otherwise null, which
        /// leaves the renderer with no material.
        /// </summary>
        private Material MatFor(string key)
        {
            Material m;
            if (matMap.TryGetValue(key, out m) && m != null) return m;
            if (!matMap.ContainsKey("concrete")) return null;
            return matMap["concrete"];
        }

        // Centre (y is height). Unity is left-handed with forward +z, so the
        // world z axis is the negation of the design z coordinates.
        private void AddBox(float w, float h, float d, float x, float y, float z, string key, float rotY, float rotX)
        {
            // The remapped key picks both the tile size and the bucket, so boxes with unknown keys
            // merge into the concrete mesh.
            if (!matMap.ContainsKey(key)) key = "concrete";
            // Metres per texture repeat for this material, passed to BoxMesh for uv scaling.
            float tile = FavelaBombDefuseConfig.TileMetres(key);
            Mesh m = BoxMesh(w, h, d, tile);
            // Angles come in radians. Mirroring z reverses the sense of rotations about x and y,
            // so both are negated before conversion to degrees.
            Quaternion rot = Quaternion.Euler(-rotX * Mathf.Rad2Deg, -rotY * Mathf.Rad2Deg, 0f);
            // Vertices are baked straight into world space here, which is why MergeMeshes combines
            // with identity matrices.
            Matrix4x4 mat = Matrix4x4.TRS(new Vector3(x, y, -z), rot, Vector3.one);
            Apply(m, mat);
            List<Mesh> bucket;
            // A bucket is created the first time its key is used.
            if (!buckets.TryGetValue(key, out bucket)) { bucket = new List<Mesh>(); buckets[key] = bucket; }
            bucket.Add(m);
        }

        /// <summary>
        /// Unrotated convenience overload.
        /// </summary>
        private void AddBox(float w, float h, float d, float x, float y, float z, string key)
        {
            AddBox(w, h, d, x, y, z, key, 0f, 0f);
        }

        private void PushCollider(float x0, float y0, float z0, float x1, float y1, float z1)
        {
            Col c;
            // Min and max are sorted per axis, so callers may pass opposite corners in any order.
            c.x0 = Mathf.Min(x0, x1); c.y0 = Mathf.Min(y0, y1); c.z0 = Mathf.Min(z0, z1);
            c.x1 = Mathf.Max(x0, x1); c.y1 = Mathf.Max(y0, y1); c.z1 = Mathf.Max(z0, z1);
            colliders.Add(c);
        }

        /// <summary>
        /// Tests a footprint, grown by margin on every side, against the keep rects on the same
        /// height. A footprint that only touches a rect is clear, because the comparisons use &lt;=
        /// and &gt;=. Example: footprint x 10..16 with margin 0.32 reaches 16.32, which overlaps a
        /// keep rect starting at x 16.2.
        /// </summary>
        private bool Blocked(float y, float x0, float x1, float z0, float z1, float margin)
        {
            for (int i = 0; i < keep.Count; i++)
            {
                KeepRect k = keep[i];
                // Heights are compared with Mathf.Approximately, so a keep rect applies only to
                // the terrace with the same y value.
                if (!Mathf.Approximately(k.y, y)) continue;
                if (x1 + margin <= k.x0 || x0 - margin >= k.x1 || z1 + margin <= k.z0 || z0 - margin >= k.z1) continue;
                return true;
            }
            return false;
        }

        // ------------------------------------------------------------ terraces

        private void BuildTerraces()
        {
            FavelaTerrace[] terraces = FavelaBombDefuseConfig.Terraces;
            for (int i = 0; i < terraces.Length; i++)
            {
                FavelaTerrace t = terraces[i];
                float depth = t.zMax - t.zMin;
                float zc = (t.zMin + t.zMax) * 0.5f;
                float width = X_MAX - X_MIN;
                // A 5 m concrete block with its top at the terrace height gives the terrace its
                // solid mass.
                AddBox(width, 5f, depth, 0f, t.y - 2.5f, zc, "concrete");
                // The ground slab is inset 0.15 m on each side and tops out at y + TERRA_TOP, just
                // above the concrete block.
                AddBox(width - 0.3f, 0.5f, depth - 0.3f, 0f, t.y + TERRA_TOP - 0.25f, zc, "ground");
                // The collider covers 3.2 m below the terrace up to the walkable top, across the
                // full map width.
                PushCollider(X_MIN, t.y - 3.2f, t.zMin, X_MAX, t.y + TERRA_TOP, t.zMax);
            }
            for (int i = 1; i < terraces.Length; i++)
            {
                FavelaTerrace t = terraces[i];
                float yLow = terraces[i - 1].y - 1.2f;
                float h = t.y - yLow;
                // A retaining wall just beyond this terrace's zMax reaches from 1.2 m below the
                // previous terrace up to this one. Example: previous y 0 and this y 2 give yLow
                // -1.2, h 3.2 and a centre at 0.4. Odd indices use concrete and even indices use
                // brick.
                AddBox(X_MAX - X_MIN, h, 0.4f, 0f, yLow + h * 0.5f, t.zMax + 0.2f, (i & 1) == 1 ? "concrete" : "brick");
                // Its collider tops out flush with the terrace surface, so the wall acts as the
                // step face between levels.
                PushCollider(X_MIN, yLow, t.zMax, X_MAX, t.y + TERRA_TOP, t.zMax + 0.4f);
            }
            // high side retaining walls so nobody walks off the side of a terrace
            for (int i = 0; i < terraces.Length; i++)
            {
                FavelaTerrace t = terraces[i];
                float depth = t.zMax - t.zMin;
                float zc = (t.zMin + t.zMax) * 0.5f;
                // Side walls are 1.4 m thick, centred at ±39.3, and cover x 38.6 to 40. Their
                // colliders rise 20 m above the terrace, far above the 7 m visible wall, so they
                // cannot be climbed.
                AddBox(1.4f, 7f, depth, -39.3f, t.y + 3.5f, zc, "concrete");
                AddBox(1.4f, 7f, depth, 39.3f, t.y + 3.5f, zc, "brick");
                PushCollider(X_MIN, t.y - 3.2f, t.zMin, -38.6f, t.y + 20f, t.zMax);
                PushCollider(38.6f, t.y - 3.2f, t.zMin, X_MAX, t.y + 20f, t.zMax);
            }
            // end walls at both ends of the map
            AddBox(X_MAX - X_MIN, 9f, 1.4f, 0f, 3f, Z_MAX - 0.7f, "brick");
            PushCollider(X_MIN, -1f, Z_MAX - 1.4f, X_MAX, 20f, Z_MAX);
            AddBox(X_MAX - X_MIN, 10f, 1.4f, 0f, 11f, Z_MIN + 0.7f, "brickDark");
            PushCollider(X_MIN, 0f, Z_MIN, X_MAX, 20f, Z_MIN + 1.4f);
        }

        // -------------------------------------------------------- stairs/ramps

        private static readonly Flight[] Flights = new[]
        {
            new Flight { x0 = -30f, x1 = -26.6f, zb = 20f, yLow = 0f, yHigh = 2f },
            new Flight { x0 = 26.6f, x1 = 30f, zb = 20f, yLow = 0f, yHigh = 2f },
            new Flight { x0 = -1.9f, x1 = 1.9f, zb = 20f, yLow = 0f, yHigh = 2f },
            new Flight { x0 = -24.5f, x1 = -21.1f, zb = 4f, yLow = 2f, yHigh = 4f },
            new Flight { x0 = -1.9f, x1 = 1.9f, zb = 4f, yLow = 2f, yHigh = 4f },
            new Flight { x0 = 26.6f, x1 = 30f, zb = 4f, yLow = 2f, yHigh = 4f },
            new Flight { x0 = -30f, x1 = -26.6f, zb = -18f, yLow = 4f, yHigh = 6f },
            new Flight { x0 = -1.9f, x1 = 1.9f, zb = -18f, yLow = 4f, yHigh = 6f },
            new Flight { x0 = 26.6f, x1 = 30f, zb = -18f, yLow = 4f, yHigh = 6f },
            new Flight { x0 = -30f, x1 = -26.6f, zb = -36f, yLow = 6f, yHigh = 8f },
            new Flight { x0 = -1.9f, x1 = 1.9f, zb = -36f, yLow = 6f, yHigh = 8f },
            new Flight { x0 = 26.6f, x1 = 30f, zb = -36f, yLow = 6f, yHigh = 8f }
        };

        /// <summary>
        /// Two brick-railed ramps beside the lowest flights. zTop is the high end, where yHigh
        /// meets the upper terrace, and the low end lies len further along +z.
        /// </summary>
        private static readonly Ramp[] Ramps = new[]
        {
            new Ramp { x0 = 1.9f, x1 = 4.6f, zTop = 20.4f, len = 6.4f, yLow = 0.02f, yHigh = 2f },
            new Ramp { x0 = -26.6f, x1 = -24f, zTop = 20.4f, len = 6.4f, yLow = 0.02f, yHigh = 2f }
        };

        /// <summary>
        /// Stairs are built as stacked solid blocks, and each ramp as a tilted slab whose walkable
        /// collider is a series of flat pieces.
        /// </summary>
        private void BuildStairsAndRamps()
        {
            for (int f = 0; f < Flights.Length; f++)
            {
                Flight fl = Flights[f];
                float rise = fl.yHigh - fl.yLow;
                // Step count is the rise divided by STEP_RISE, rounded, with a minimum of 2; tread
                // is then the exact height per step, e.g. 2 / 9 = 0.222.
                int n = Mathf.Max(2, Mathf.RoundToInt(rise / STEP_RISE));
                float tread = rise / n;
                float width = fl.x1 - fl.x0;
                float xc = (fl.x0 + fl.x1) * 0.5f;
                for (int i = 1; i <= n; i++)
                {
                    float top = fl.yLow + i * tread;
                    // Step i spans z from zb + (n - i) * STEP_RUN to one run further. With n 9 and
                    // zb 20, step 1 spans 22.72 to 23.06 and step 9 spans 20 to 20.34, so the
                    // stair climbs toward zb.
                    float zf = fl.zb + (n - (i - 1)) * STEP_RUN;
                    float zb = fl.zb + (n - i) * STEP_RUN;
                    // Each block reaches from 0.3 m below the lower terrace up to its own top, so
                    // there is no gap beneath any step.
                    float drop = top - fl.yLow + 0.3f;
                    AddBox(width, drop, STEP_RUN, xc, top - drop * 0.5f, (zb + zf) * 0.5f, "concrete");
                    PushCollider(fl.x0, fl.yLow - 0.3f, zb, fl.x1, top, zf);
                }
            }
            for (int rm = 0; rm < Ramps.Length; rm++)
            {
                Ramp r = Ramps[rm];
                float width = r.x1 - r.x0;
                float xc = (r.x0 + r.x1) * 0.5f;
                float rise = r.yHigh - r.yLow;
                // For the listed ramps, rise 1.98 over len 6.4 gives a slope of about 0.30 rad and
                // a slab length of √44.88 ≈ 6.70 m.
                float slope = Mathf.Atan2(rise, r.len);
                float hyp = Mathf.Sqrt(r.len * r.len + rise * rise);
                float zc = r.zTop + r.len * 0.5f;
                // The slab is 0.34 m thick, and its centre is lowered 0.16 m so its top sits about
                // on the line from yLow to yHigh.
                AddBox(width, 0.34f, hyp, xc, (r.yLow + r.yHigh) * 0.5f - 0.16f, zc, "concrete", 0f, slope);
                AddBox(0.22f, 0.85f, hyp, r.x0 - 0.08f, (r.yLow + r.yHigh) * 0.5f + 0.42f, zc, "brick", 0f, slope);
                AddBox(0.22f, 0.85f, hyp, r.x1 + 0.08f, (r.yLow + r.yHigh) * 0.5f + 0.42f, zc, "brick", 0f, slope);
                // Rail colliders are flat boxes that cover the whole ramp length and reach 0.4 m
                // above the high end, rather than following the slope.
                PushCollider(r.x0 - 0.22f, r.yLow, r.zTop, r.x0 + 0.05f, r.yHigh + 0.4f, r.zTop + r.len);
                PushCollider(r.x1 - 0.05f, r.yLow, r.zTop, r.x1 + 0.22f, r.yHigh + 0.4f, r.zTop + r.len);
                // The slope is approximated by 14 flat collider pieces, each topped at the ramp
                // height of its midpoint, so steps are 1.98 / 14 ≈ 0.14 m. Piece 0 spans z 26.34
                // to 26.8 and tops out at 0.02 + 1.98 / 28 ≈ 0.09.
                const int PIECES = 14;
                for (int k = 0; k < PIECES; k++)
                {
                    float u0 = k / (float)PIECES, u1 = (k + 1) / (float)PIECES;
                    float za = r.zTop + r.len * (1f - u1);
                    float zb = r.zTop + r.len * (1f - u0);
                    float top = r.yLow + rise * ((u0 + u1) * 0.5f);
                    PushCollider(r.x0, r.yLow - 0.3f, za, r.x1, top, zb);
                }
            }
        }

        private void SeedKeepRects()
        {
            // Every corridor becomes a keep rect on its terrace height.
            foreach (Corridor c in BuildCorridors()) keep.Add(new KeepRect { y = c.y, x0 = c.x0, x1 = c.x1, z0 = c.z0, z1 = c.z1 });
            // stairwells and ramp bands stay clear of buildings
            for (int f = 0; f < Flights.Length; f++)
            {
                Flight fl = Flights[f];
                int n = Mathf.Max(2, Mathf.RoundToInt((fl.yHigh - fl.yLow) / STEP_RISE));
                // A stair footprint is kept clear on the lower terrace, from zb out to zb + n *
                // STEP_RUN.
                keep.Add(new KeepRect { y = fl.yLow, x0 = fl.x0, x1 = fl.x1, z0 = fl.zb, z1 = fl.zb + n * STEP_RUN });
            }
            // Three rects around site A's pad (x -31 to -17, z -15.4 to -1) on height 4, then one
            // around site B's pad (x 16 to 32, z 6 to 20) on height 2, each with about 0.4 m of
            // extra clearance.
            keep.Add(new KeepRect { y = 4f, x0 = -31.4f, x1 = -16.6f, z0 = -15.8f, z1 = -0.6f });
            keep.Add(new KeepRect { y = 4f, x0 = -33f, x1 = -16f, z0 = -1f, z1 = 4.4f });
            keep.Add(new KeepRect { y = 4f, x0 = -17f, x1 = -10.5f, z0 = -16f, z1 = -1f });
            keep.Add(new KeepRect { y = 2f, x0 = 15.6f, x1 = 32.4f, z0 = 5.4f, z1 = 20.4f });
        }

        /// <summary>
        /// Walkable lanes per terrace height. Several share x bands with the flights and ramps,
        /// such as -30 to -26.6, -1.9 to 1.9 and 26.6 to 30.
        /// </summary>
        private static Corridor[] BuildCorridors()
        {
            return new[] {
                new Corridor { y = 0f, x0 = -7.5f, x1 = 7.5f, z0 = 40.5f, z1 = 54.4f },
                new Corridor { y = 0f, x0 = -30f, x1 = -7.5f, z0 = 44.4f, z1 = 47.8f },
                new Corridor { y = 0f, x0 = 7.5f, x1 = 30f, z0 = 44.4f, z1 = 47.8f },
                new Corridor { y = 0f, x0 = -30f, x1 = -26.6f, z0 = 20f, z1 = 47.8f },
                new Corridor { y = 0f, x0 = 26.6f, x1 = 30f, z0 = 20f, z1 = 47.8f },
                new Corridor { y = 0f, x0 = -1.9f, x1 = 1.9f, z0 = 20f, z1 = 40.5f },
                new Corridor { y = 0f, x0 = -30f, x1 = 30f, z0 = 31.5f, z1 = 34.9f },
                new Corridor { y = 0f, x0 = 1.9f, x1 = 4.6f, z0 = 20f, z1 = 27.2f },
                new Corridor { y = 0f, x0 = -26.6f, x1 = -24f, z0 = 20f, z1 = 27.2f },
                new Corridor { y = 2f, x0 = -30f, x1 = -26.6f, z0 = 4f, z1 = 20f },
                new Corridor { y = 2f, x0 = 26.6f, x1 = 30f, z0 = 4f, z1 = 20f },
                new Corridor { y = 2f, x0 = -1.9f, x1 = 1.9f, z0 = 4f, z1 = 20f },
                new Corridor { y = 2f, x0 = -30f, x1 = 30f, z0 = 6.2f, z1 = 9.6f },
                new Corridor { y = 2f, x0 = 1.9f, x1 = 4.6f, z0 = 16f, z1 = 20f },
                new Corridor { y = 2f, x0 = -26.6f, x1 = -24f, z0 = 16f, z1 = 20f },
                new Corridor { y = 4f, x0 = -24.5f, x1 = -21.1f, z0 = -1f, z1 = 4f },
                new Corridor { y = 4f, x0 = -1.9f, x1 = 1.9f, z0 = -18f, z1 = 4f },
                new Corridor { y = 4f, x0 = -17f, x1 = -1.9f, z0 = -12.5f, z1 = -9.1f },
                new Corridor { y = 4f, x0 = 26.6f, x1 = 30f, z0 = -14.9f, z1 = 4f },
                new Corridor { y = 6f, x0 = -30f, x1 = -26.6f, z0 = -36f, z1 = -18f },
                new Corridor { y = 6f, x0 = -1.9f, x1 = 1.9f, z0 = -36f, z1 = -18f },
                new Corridor { y = 6f, x0 = 26.6f, x1 = 30f, z0 = -36f, z1 = -18f },
                new Corridor { y = 6f, x0 = -30f, x1 = 30f, z0 = -29f, z1 = -25.6f },
                new Corridor { y = 8f, x0 = -7.5f, x1 = 7.5f, z0 = -55f, z1 = -40.5f },
                new Corridor { y = 8f, x0 = -30f, x1 = -7.5f, z0 = -46.5f, z1 = -43.1f },
                new Corridor { y = 8f, x0 = 7.5f, x1 = 30f, z0 = -46.5f, z1 = -43.1f },
                new Corridor { y = 8f, x0 = -30f, x1 = -26.6f, z0 = -43.1f, z1 = -36f },
                new Corridor { y = 8f, x0 = 26.6f, x1 = 30f, z0 = -43.1f, z1 = -36f },
                new Corridor { y = 8f, x0 = -1.9f, x1 = 1.9f, z0 = -40.5f, z1 = -36f }
            };
        }

        // -------------------------------------------------------- houses

        private static readonly string[] Plasters =
        {
            "plasterPink", "plasterBlue", "plasterYellow", "plasterGreen", "plasterTeal"
        };

        /// <summary>
        /// Consumes one draw, or two when plaster is chosen.
        /// </summary>
        private string PickWall()
        {
            // some bare brick walls among the painted plaster
            float r = rnd.Next();
            // For draws between 0 and 1, this gives 30% brick and 15% dark brick; the other 55% is
            // split evenly over the five plasters.
            if (r < 0.30f) return "brick";
            if (r < 0.45f) return "brickDark";
            // The modulo keeps the index in range even if the product equals the array length.
            return Plasters[(int)(rnd.Next() * Plasters.Length) % Plasters.Length];
        }

        private void BuildHouses()
        {
            // Keep rects must exist before any house is tested with Blocked. Only keep rects are
            // tested; placed houses are not added to keep.
            SeedKeepRects();
            foreach (FavelaTerrace t in FavelaBombDefuseConfig.Terraces)
            {
                // Rows and columns step by 6.8 m. Across x, slots start at -38 and continue while
                // below 38, which gives 12 columns from -38 to 36.8.
                for (float rowZ = t.zMin + 0.9f; rowZ < t.zMax - 1.6f; rowZ += 6.8f)
                {
                    for (float xa = X_MIN + 2f; xa < X_MAX - 2f; xa += 6.8f)
                    {
                        // For draws between 0 and 1, width and depth fall in 6.5 to 7.4 m, and the
                        // centre is jittered by up to ±0.45 m from the slot centre.
                        float w = 6.5f + rnd.Next() * 0.9f;
                        float d = 6.5f + rnd.Next() * 0.9f;
                        float cx = xa + 3.4f + (rnd.Next() - 0.5f) * 0.9f;
                        float cz = rowZ + 3.4f + (rnd.Next() - 0.5f) * 0.9f;
                        // Height uses the product of two draws, which skews toward low values:
                        // most houses stay near 3.1 m, with a few up to 7.8 m.
                        float h = 3.1f + rnd.Next() * rnd.Next() * 4.7f;
                        string wall = PickWall();
                        bool placed = false;
                        // The first attempt is full size; the second shrinks both sides to 62%,
                        // e.g. 7 m becomes 4.34 m. Each attempt clamps the centre to keep 1.6 m
                        // from the side limits and 0.35 m from the terrace's z edges.
                        for (int attempt = 0; attempt < 2 && !placed; attempt++)
                        {
                            if (attempt == 1) { w *= 0.62f; d *= 0.62f; }
                            float hw = w * 0.5f, hd = d * 0.5f;
                            cx = Mathf.Clamp(cx, X_MIN + hw + 1.6f, X_MAX - hw - 1.6f);
                            cz = Mathf.Clamp(cz, t.zMin + hd + 0.35f, t.zMax - hd - 0.35f);
                            placed = !Blocked(t.y, cx - hw, cx + hw, cz - hd, cz + hd, 0.32f);
                        }
                        // A slot blocked in both attempts is skipped, but its draws are already
                        // consumed, so later slots do not move.
                        if (!placed) continue;
                        AddHouse(t.y, cx, cz, w, d, h, wall, t.zMin, t.zMax);
                    }
                }
            }
        }

        /// <summary>
        /// Each feature below consumes random draws, and AddHouse itself runs only for houses that
        /// were placed.
        /// </summary>
        private void AddHouse(float y, float cx, float cz, float w, float d, float h, string mat, float zLo, float zHi)
        {
            // one closed volume per house, with a brick base under plaster walls
            AddBox(w, h, d, cx, y + h * 0.5f, cz, mat);
            // Plaster houses get a brick base course 0.035 m proud of each face, with height
            // min(1.5, 0.28h): 1.12 m for a 4 m house, capped at 1.5 m from about 5.4 m up.
            if (mat != "brick" && mat != "brickDark")
            {
                float ctop = Mathf.Min(1.5f, h * 0.28f);
                AddBox(w + 0.07f, ctop, d + 0.07f, cx, y + ctop * 0.5f, cz, rnd.Next() < 0.6f ? "brickDark" : "brick");
            }
            // The collider extends 0.1 m below the ground and 0.55 m above the wall top.
            PushCollider(cx - w * 0.5f, y - 0.1f, cz - d * 0.5f, cx + w * 0.5f, y + h + 0.55f, cz + d * 0.5f);
            float topY = y + h;
            // 72% of houses get a flat slab with a parapet; the rest get a tilted metal sheet
            // roof.
            if (rnd.Next() < 0.72f)
            {
                // concrete slab on top, then a roof deck with a low wall
                float pw = w + 0.34f, pd = d + 0.34f;
                AddBox(pw, 0.22f, pd, cx, topY + 0.11f, cz, "concrete");
                float deckAt = topY + 0.22f;
                // With three walls, the side at cz - pd/2 is left open. Parapets have no
                // colliders.
                int walls = rnd.Next() < 0.55f ? 4 : 3;
                for (int side = 0; side < walls; side++)
                {
                    if (side == 0) AddBox(0.18f, 0.42f, pd, cx + pw * 0.5f - 0.09f, deckAt + 0.21f, cz, "concrete");
                    else if (side == 1) AddBox(0.18f, 0.42f, pd, cx - pw * 0.5f + 0.09f, deckAt + 0.21f, cz, "concrete");
                    else if (side == 2) AddBox(pw - 0.36f, 0.42f, 0.18f, cx, deckAt + 0.21f, cz + pd * 0.5f - 0.09f, "concrete");
                    else AddBox(pw - 0.36f, 0.42f, 0.18f, cx, deckAt + 0.21f, cz - pd * 0.5f + 0.09f, "concrete");
                }
                // some larger roof decks are listed as roofs
                if (w > 4.2f && d > 4.2f && rnd.Next() < 0.60f)
                    roofList.Add(new FavelaRoof { center = new Vector3(cx, deckAt, -cz), w = w - 0.5f, d = d - 0.5f });
            }
            else
            {
                // The sheet overhangs by 0.45 m in x and 0.5 m in z and is pitched by 0.07 rad,
                // with a wooden strip along the +z edge.
                AddBox(w + 0.9f, 0.12f, d + 1f, cx, topY + 0.44f, cz, "metalSheet", 0f, 0.07f);
                AddBox(w + 0.9f, 0.14f, 0.18f, cx, topY + 0.32f, cz + (d + 1f) * 0.5f - 0.12f, "wood");
            }
            // a balcony with railings on wooden posts
            if (rnd.Next() < 0.32f)
            {
                // The balcony floor sits at h - 1.1 above the ground, but never lower than 2.7.
                // dir picks the +z or -z face.
                float ch = y + Mathf.Max(2.7f, h - 1.1f);
                float span = 1.0f + rnd.Next() * 0.4f;
                float bw = w * 0.62f;
                float dir = rnd.Next() < 0.5f ? 1f : -1f;
                // The slab starts 0.12 m inside the wall and projects span metres out, while the
                // railing lip sits near its outer edge. Balconies get no colliders.
                float footZ = cz + dir * (d * 0.5f + span * 0.5f - 0.12f);
                float lipZ = cz + dir * (d * 0.5f + span - 0.14f);
                AddBox(bw, 0.12f, span, cx, ch, footZ, "concrete");
                AddBox(bw, 0.82f, 0.07f, cx, ch + 0.47f, lipZ, "metalSheet");
                AddBox(0.07f, 0.82f, span, cx - bw * 0.5f + 0.04f, ch + 0.47f, footZ, "metalSheet");
                AddBox(0.07f, 0.82f, span, cx + bw * 0.5f - 0.04f, ch + 0.47f, footZ, "metalSheet");
                // The posts stand at the lip, from the ground up to just under the slab.
                AddBox(0.10f, ch - y - 0.06f, 0.1f, cx - bw * 0.5f + 0.16f, y + (ch - y) * 0.5f, lipZ, "wood");
                AddBox(0.10f, ch - y - 0.06f, 0.1f, cx + bw * 0.5f - 0.16f, y + (ch - y) * 0.5f, lipZ, "wood");
            }
            // small shed against a side wall
            if (rnd.Next() < 0.22f)
            {
                float sw = 2.2f + rnd.Next() * 1.8f;
                float sd = 2.2f + rnd.Next() * 1.8f;
                float sh = 2.1f + rnd.Next() * 1.2f;
                float side = rnd.Next() < 0.5f ? -1f : 1f;
                // The shed overlaps the house's x face by 0.06 m and slides randomly along z
                // within the spare depth d - sd; that range is 0 when the shed is deeper than the
                // house.
                float sx = cx + side * (w * 0.5f + sw * 0.5f - 0.06f);
                float sz = cz + (rnd.Next() - 0.5f) * Mathf.Max(0f, d - sd);
                float x0 = sx - sw * 0.5f, x1 = sx + sw * 0.5f;
                float z0 = sz - sd * 0.5f, z1 = sz + sd * 0.5f;
                // The shed is built only inside the side margins and the terrace band and clear of
                // keep rects; its wall material is drawn only when it passes.
                if (x0 > X_MIN + 1.8f && x1 < X_MAX - 1.8f && z0 > zLo + 0.2f && z1 < zHi - 0.2f && !Blocked(y, x0, x1, z0, z1, 0.15f))
                {
                    AddBox(sw, sh, sd, sx, y + sh * 0.5f, sz, PickWall());
                    AddBox(sw + 0.3f, 0.1f, sd + 0.3f, sx, y + sh + 0.06f, sz, "metalSheet");
                    PushCollider(x0, y - 0.1f, z0, x1, y + sh + 0.15f, z1);
                }
            }
        }

        // ---------------------------------------------------------- sites

        private void BuildSiteA()
        {
            // The pad tops out at 4.06. The 14 × 14.4 box centred at (-24, -8.2) covers x -31 to
            // -17 and z -15.4 to -1, matching its collider, which starts at 3.4.
            float y = 4f + PAD_TOP;
            AddBox(14f, 0.5f, 14.4f, -24f, y - 0.25f, -8.2f, "concrete");
            PushCollider(-31f, 3.4f, -15.4f, -17f, y, -1f);
            float wy = y + 0.45f;
            // Two 0.9 m kerbs run along the pad's x edges.
            AddBox(0.30f, 0.9f, 14.4f, -30.9f, wy, -8.2f, "concrete");
            PushCollider(-31.05f, y, -15.4f, -30.75f, y + 0.9f, -1f);
            AddBox(0.30f, 0.9f, 14.4f, -17.1f, wy, -8.2f, "concrete");
            PushCollider(-17.25f, y, -15.4f, -16.95f, y + 0.9f, -1f);
            // The wall near z -1 leaves a gap from x -24.7 to -21.1 that matches the y 4 corridor
            // at x -24.5 to -21.1.
            AddBox(6.3f, 0.9f, 0.30f, -27.85f, wy, -1.05f, "concrete");
            PushCollider(-31f, y, -1.2f, -24.7f, y + 0.9f, -0.9f);
            AddBox(4.1f, 0.9f, 0.30f, -19.05f, wy, -1.05f, "concrete");
            PushCollider(-21.1f, y, -1.2f, -17f, y + 0.9f, -0.9f);
            // Lower walls at z 4.05 leave a gap from -24.6 to -21.1, in line with the flight whose
            // top is at zb 4. Each box's bottom is at y 4, matching its collider.
            AddBox(6.4f, 0.62f, 0.30f, -27.8f, y + 0.25f, 4.05f, "concrete");
            PushCollider(-31f, 4f, 3.9f, -24.6f, 4f + 0.62f, 4.2f);
            AddBox(4.0f, 0.62f, 0.30f, -19.1f, y + 0.25f, 4.05f, "concrete");
            PushCollider(-21.1f, 4f, 3.9f, -17.1f, 4f + 0.62f, 4.2f);
            // a low block inside the site
            AddBox(2.4f, 0.45f, 1.1f, -27.6f, y + 0.22f, -11.6f, "concrete");
            PushCollider(-28.8f, y, -12.15f, -26.4f, y + 0.45f, -11.05f);
        }

        private void BuildSiteB()
        {
            // The pad tops out at 2.06 and covers x 16 to 32 and z 6 to 20; the deck above sits
            // 3.5 m higher, at 5.56.
            float y = 2f + PAD_TOP;
            AddBox(16f, 0.5f, 14f, 24f, y - 0.25f, 13f, "concrete");
            PushCollider(16f, 1.45f, 6f, 32f, y, 20f);
            float deck = y + 3.5f;
            // wooden stilts hold up a metal-sheet deck
            float[] lx = { 18f, 24f, 30f };
            float[] lz = { 7.6f, 18.4f };
            // Six stilts on a 3 × 2 grid, each with its own post collider.
            for (int li = 0; li < lx.Length; li++)
                for (int lj = 0; lj < lz.Length; lj++)
                {
                    AddBox(0.28f, 3.5f, 0.28f, lx[li], y + 3.5f * 0.5f, lz[lj], "wood");
                    PushCollider(lx[li] - 0.14f, y, lz[lj] - 0.14f, lx[li] + 0.14f, y + 3.5f, lz[lj] + 0.14f);
                }
            // The deck sheet, pitched 0.05 rad, and its beams have no colliders.
            AddBox(15.6f, 0.14f, 12.6f, 24f, deck + 0.05f, 13f, "metalSheet", 0f, 0.05f);
            float[] beams = { 7.6f, 12.4f, 18.4f };
            for (int bi = 0; bi < beams.Length; bi++) AddBox(15.6f, 0.16f, 0.2f, 24f, deck - 0.1f, beams[bi], "wood");
            // south wall
            AddBox(14f, 2.6f, 0.30f, 24f, y + 2.6f * 0.5f, 19.5f, "brick");
            PushCollider(17f, y, 19.35f, 31f, y + 2.6f, 19.65f);
            // plaster wall on the west edge
            AddBox(0.30f, 2.2f, 5.2f, 17.1f, y + 1.1f, 16.8f, "plasterBlue");
            PushCollider(16.95f, y, 14.2f, 17.25f, y + 2.2f, 19.4f);
            // wooden crates under the deck
            AddBox(4.4f, 1.05f, 0.9f, 24f, y + 0.52f, 17.6f, "wood");
            PushCollider(21.8f, y, 17.15f, 26.2f, y + 1.05f, 18.05f);
            AddBox(1.1f, 0.9f, 1.1f, 28.6f, y + 0.45f, 16.9f, "wood");
            PushCollider(28.05f, y, 16.35f, 29.15f, y + 0.9f, 17.45f);
            // low walls along the open edges
            AddBox(0.28f, 0.85f, 6f, 16.3f, y + 0.42f, 9.2f, "concrete");
            PushCollider(16.16f, y, 6.2f, 16.44f, y + 0.85f, 12.2f);
            AddBox(4.6f, 0.85f, 0.28f, 29.7f, y + 0.42f, 6.3f, "concrete");
            PushCollider(27.4f, y, 6.16f, 32f, y + 0.85f, 6.44f);
            // the deck is a roof to jump down from
            roofList.Add(new FavelaRoof { center = new Vector3(24f, deck + 0.12f, -13f), w = 10f, d = 8f });
        }

        /// <summary>
        /// The wall is rotated, but its collider is the axis-aligned bounding box of the rotated
        /// footprint. Example: len 3.4 at 0.22 rad gives half sizes 1.69 in x and 0.53 in z, so the
        /// collider is wider in z than the 0.32 m wall.
        /// </summary>
        private void LowWall(float x, float z, float len, float y, float rotY, string mat, float hgt)
        {
            AddBox(len, hgt, 0.32f, x, y + hgt * 0.5f, z, mat, rotY, 0f);
            float cos = Mathf.Abs(Mathf.Cos(rotY)), sin = Mathf.Abs(Mathf.Sin(rotY));
            float hx = (len * cos + 0.32f * sin) * 0.5f, hz = (len * sin + 0.32f * cos) * 0.5f;
            PushCollider(x - hx, y, z - hz, x + hx, y + hgt, z + hz);
        }

        private void BuildCover()
        {
            // The y argument is each terrace height plus TERRA_TOP, so each wall stands on the
            // ground slab.
            LowWall(-5.2f, 43.6f, 3.4f, TERRA_TOP, 0.22f, "concrete", 1.05f);
            LowWall(5.2f, 51.4f, 3.4f, TERRA_TOP, -0.18f, "brick", 0.9f);
            LowWall(-4.6f, -43.4f, 3.2f, 8f + TERRA_TOP, -0.2f, "concrete", 1.05f);
            LowWall(4.6f, -51.2f, 3.2f, 8f + TERRA_TOP, 0.16f, "brick", 0.9f);
            LowWall(-13.4f, 33.2f, 4.2f, TERRA_TOP, 0f, "concrete", 0.95f);
            LowWall(13.8f, 33.2f, 4.2f, TERRA_TOP, 0f, "concrete", 0.95f);
            LowWall(11.2f, 8f, 4f, 2f + TERRA_TOP, 0f, "brick", 0.95f);
            LowWall(-12.6f, 8f, 4f, 2f + TERRA_TOP, 0f, "brick", 0.95f);
            LowWall(-13.6f, -10.9f, 3.6f, 4f + TERRA_TOP, 0f, "concrete", 0.9f);
            LowWall(12.4f, -26.9f, 4f, 6f + TERRA_TOP, 0f, "concrete", 0.9f);
        }

        private void BuildBridgesAndHills()
        {
            // centre catwalk
            AddBox(12.6f, 0.30f, 2.6f, 0f, 3.6f, 36.4f, "concrete", 0f, 0.02f);
            AddBox(12.6f, 0.7f, 0.14f, 0f, 4.1f, 37.6f, "metalSheet");
            // a raised walkway on the west side
            AddBox(8.4f, 0.30f, 2.2f, -28.3f, 3.4f, 38.6f, "concrete");
            AddBox(8.4f, 0.7f, 0.14f, -28.3f, 3.9f, 39.6f, "metalSheet");
            // a raised walkway on the east side
            AddBox(7.6f, 0.30f, 2.2f, 28.3f, 3.5f, 26.2f, "concrete");
            AddBox(7.6f, 0.7f, 0.14f, 28.3f, 4f, 27.2f, "metalSheet");
            // hills around the map
            float[,] hills =
            {
                { -90f, 46f, -140f, 120f, 30f, 90f },
                { 10f, 54f, -165f, 150f, 32f, 80f },
                { 86f, 40f, -120f, 90f, 26f, 80f },
                { -150f, 34f, -40f, 80f, 26f, 110f },
                { 150f, 32f, -10f, 80f, 24f, 120f }
            };
            // Columns 0, 1, 2, 3 and 5 give x, height, z, width and depth. Each hill's centre is
            // at height/2 - 8, so its base sits 8 m below y 0; a 46 m hill tops out at 38.
            for (int i = 0; i < hills.GetLength(0); i++)
                AddBox(hills[i, 3], hills[i, 1], hills[i, 5], hills[i, 0], hills[i, 1] * 0.5f - 8f, hills[i, 2], "concrete");
            // distant buildings of varied size
            for (int i = 0; i < 14; i++)
            {
                // Fourteen buildings scattered at x -120 to 120 and design z -150 to -90 (Unity
                // +90 to +150), lifted 10 to 32 m off the ground. This is the last use of rnd in a
                // build.
                float dx = -120f + rnd.Next() * 240f;
                float dz = -150f + rnd.Next() * 60f;
                float w = 8f + rnd.Next() * 10f, h = 7f + rnd.Next() * 12f, d = 8f + rnd.Next() * 10f;
                AddBox(w, h, d, dx, 10f + rnd.Next() * 22f + h * 0.5f, dz, rnd.Next() < 0.5f ? "brickDark" : "plasterYellow");
            }
        }

        // ----------------------------------------------------------- merge/io

        private void MergeMeshes()
        {
            // Both counters are recomputed from scratch for each build.
            triangleCount = 0;
            drawCallEstimate = 0;
            foreach (KeyValuePair<string, List<Mesh>> kv in buckets)
            {
                List<Mesh> bucket = kv.Value;
                if (bucket.Count == 0) continue;
                CombineInstance[] combines = new CombineInstance[bucket.Count];
                for (int i = 0; i < bucket.Count; i++)
                {
                    combines[i].mesh = bucket[i];
                    // Vertices are already in world space, so no per-piece transform is applied.
                    combines[i].transform = Matrix4x4.identity;
                    combines[i].lightmapScaleOffset = Vector4.one;
                }
                Mesh merged = new Mesh();
                merged.name = "world-" + kv.Key;
                // 32-bit indices let a bucket pass 65535 vertices; at 24 vertices per box, that is
                // more than 2730 boxes of one material.
                merged.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                // All pieces are merged into one submesh, and the transforms are ignored as the
                // flag says.
                merged.CombineMeshes(combines, true, false);
                merged.RecalculateBounds();
                GameObject go = new GameObject("world-" + kv.Key);
                go.transform.SetParent(builtRoot, false);
                go.isStatic = true;
                go.AddComponent<MeshFilter>().sharedMesh = merged;
                MeshRenderer mr = go.AddComponent<MeshRenderer>();
                mr.sharedMaterial = MatFor(kv.Key);
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                mr.receiveShadows = true;
                // Each box contributes 12 triangles, so triangleCount is 12 times the box count.
                triangleCount += merged.triangles.Length / 3;
                drawCallEstimate++;
                // CombineMeshes copies the data into the merged mesh, so the per-box meshes can be
                // destroyed.
                for (int i = 0; i < bucket.Count; i++) Destroy(bucket[i]);
            }
        }

        /// <summary>
        /// Creates one GameObject per collider record; its name carries the record's index in
        /// creation order.
        /// </summary>
        private void BuildColliders()
        {
            Transform cRoot = new GameObject("Colliders").transform;
            cRoot.SetParent(builtRoot, false);
            for (int i = 0; i < colliders.Count; i++)
            {
                Col c = colliders[i];
                GameObject go = new GameObject("Col_" + i);
                go.transform.SetParent(cRoot, false);
                go.isStatic = true;
                // The centre's z is negated here, turning design coordinates into Unity
                // coordinates.
                go.transform.position = new Vector3((c.x0 + c.x1) * 0.5f, (c.y0 + c.y1) * 0.5f, -(c.z0 + c.z1) * 0.5f);
                BoxCollider bc = go.AddComponent<BoxCollider>();
                bc.size = new Vector3(Mathf.Abs(c.x1 - c.x0), Mathf.Abs(c.y1 - c.y0), Mathf.Abs(c.z1 - c.z0));
            }
            // Must run after the last PushCollider, or later boxes would be missing from both the
            // scene and the count.
            colliderCount = colliders.Count;
        }

        private void BuildData()
        {
            // Site centres are written directly in Unity coordinates: site A's pad, at design z
            // -8.2, is at Unity z 8.2.
            siteA = new FavelaSite { id = "A", name = "Becão da Laje", center = new Vector3(-24f, 4f, 8f), radius = 7f };
            siteB = new FavelaSite { id = "B", name = "Barracão do Ponto", center = new Vector3(24f, 2f, -12f), radius = 7f };
            // The attack spawn is at Unity z -48 (design 48) on the low terrace; the defend spawn
            // faces the other way at design -48 on the y 8 terrace.
            attackSpawn = new FavelaSpawn { pos = new Vector3(0f, PAD_TOP, -48f), yaw = 0f };
            defendSpawn = new FavelaSpawn { pos = new Vector3(0f, 8f + PAD_TOP, 48f), yaw = 180f };
            roofs = roofList.ToArray();
            routes = new[]
            {
                new FavelaRoute
                {
                    // Route points are given in design coordinates through V, 0.1 m above the
                    // surface. Routes A and MID end at site A's pad, and route B ends at design
                    // (24, 12) on site B.
                    id = "A", name = "Rota A", color = FavelaBombDefuseConfig.RouteAColor,
                    points = new[] {
                        V(0f, 0.1f, 48f), V(-6.5f, 0.1f, 46f), V(-20f, 0.1f, 46f), V(-28.3f, 0.1f, 44f),
                        V(-28.3f, 0.1f, 24f), V(-28.3f, 1.1f, 21f), V(-28.3f, 2.1f, 18f), V(-28.3f, 2.1f, 9f),
                        V(-25.5f, 2.1f, 8f), V(-22.8f, 2.1f, 6.4f), V(-22.8f, 3.1f, 5f), V(-22.8f, 4.1f, 2f),
                        V(-22.8f, 4.1f, -1f), V(-24f, 4.1f, -8f)
                    }
                },
                new FavelaRoute
                {
                    id = "B", name = "Rota B", color = FavelaBombDefuseConfig.RouteBColor,
                    points = new[] {
                        V(0f, 0.1f, 48f), V(6.5f, 0.1f, 46f), V(20f, 0.1f, 46f), V(28.3f, 0.1f, 44f),
                        V(28.3f, 0.1f, 24f), V(28.3f, 1.1f, 21f), V(28.3f, 2.1f, 18f), V(28.3f, 2.1f, 12f),
                        V(24f, 2.1f, 12f)
                    }
                },
                new FavelaRoute
                {
                    id = "MID", name = "Rota Central", color = FavelaBombDefuseConfig.RouteMidColor,
                    points = new[] {
                        V(0f, 0.1f, 48f), V(0f, 0.1f, 33f), V(0f, 0.1f, 22f), V(0f, 1.1f, 20f), V(0f, 2.1f, 16f),
                        V(0f, 2.1f, 9f), V(0f, 3.1f, 5f), V(0f, 4.1f, 2f), V(0f, 4.1f, -3f), V(0f, 4.1f, -10.8f),
                        V(-9f, 4.1f, -10.8f), V(-16.5f, 4.1f, -10.8f), V(-21f, 4.1f, -9.5f), V(-24f, 4.1f, -8f)
                    }
                }
            };
            // Resets the public bounds to the constants in case they were edited in the inspector.
            minX = X_MIN; maxX = X_MAX; minZ = Z_MIN; maxZ = Z_MAX;
        }

        /// <summary>
        /// Converts a design point to Unity space by negating z.
        /// </summary>
        private static Vector3 V(float x, float y, float z) { return new Vector3(x, y, -z); }

        // ------------------------------------------------------- atmosphere

        private void BuildAtmosphere()
        {
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogColor = FavelaBombDefuseConfig.Fog;
            // Linear fog starts at 45 m and is full at 190 m.
            RenderSettings.fogStartDistance = 45f;
            RenderSettings.fogEndDistance = 190f;
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = FavelaBombDefuseConfig.HemiSky * 0.6f;
            RenderSettings.ambientEquatorColor = FavelaBombDefuseConfig.SkyHorizon * 0.42f;
            RenderSettings.ambientGroundColor = FavelaBombDefuseConfig.HemiGround * 0.6f;
            RenderSettings.ambientIntensity = 1.0f;
            RenderSettings.skybox = BuildSkybox();
            GameObject sunGo = new GameObject("Sun");
            sunGo.transform.SetParent(builtRoot, false);
            // Only the direction matters for a directional light: it points from (52, 66, -46)
            // toward (0, 4, -6).
            sunGo.transform.position = new Vector3(52f, 66f, -46f);
            sunGo.transform.LookAt(new Vector3(0f, 4f, -6f));
            Light sl = sunGo.AddComponent<Light>();
            sl.type = LightType.Directional;
            sl.color = FavelaBombDefuseConfig.Sun;
            sl.intensity = 1.25f;
            sl.shadows = LightShadows.Soft;
            sl.shadowStrength = 0.85f;
            sun = sunGo.transform;
            // a weak sky fill from another side keeps shaded walls readable
            GameObject fillGo = new GameObject("Fill");
            fillGo.transform.SetParent(builtRoot, false);
            fillGo.transform.rotation = Quaternion.Euler(55f, 210f, 0f);
            Light fl = fillGo.AddComponent<Light>();
            fl.type = LightType.Directional;
            fl.color = FavelaBombDefuseConfig.HemiSky;
            fl.intensity = 0.18f;
            fl.shadows = LightShadows.None;
            // This sets a global quality setting, not a per-light one, so it affects the whole
            // scene.
            QualitySettings.shadowDistance = 120f;
        }

        private static Material BuildSkybox()
        {
            // The cached material is returned if present, so the texture is generated once per
            // run.
            if (skyboxMat != null) return skyboxMat;
            // A vertical gradient texture for a warm, hazy sky.
            Texture2D tex = new Texture2D(4, 128, TextureFormat.RGBA32, false);
            tex.name = "FavelaBombDefuse_SkyGradient";
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            Color[] px = new Color[4 * 128];
            for (int y = 0; y < 128; y++)
            {
                // t runs from 0 at the bottom row of the texture to 1 at the top. The bands are
                // 0–0.30, 0.30–0.495, 0.495–0.53, 0.53–0.66, and 0.66–1.
                float t = y / 127f;
                Color col;
                if (t < 0.30f) col = Color.Lerp(FavelaBombDefuseConfig.Hex("a98a6a"), FavelaBombDefuseConfig.Hex("d3a97e"), t / 0.30f);
                else if (t < 0.495f) col = Color.Lerp(FavelaBombDefuseConfig.Hex("d3a97e"), FavelaBombDefuseConfig.Fog, (t - 0.30f) / 0.195f);
                else if (t < 0.53f) col = Color.Lerp(FavelaBombDefuseConfig.Fog, FavelaBombDefuseConfig.SkyHorizon, (t - 0.495f) / 0.035f);
                else if (t < 0.66f) col = Color.Lerp(FavelaBombDefuseConfig.SkyHorizon, FavelaBombDefuseConfig.Hex("d6c3a8"), (t - 0.53f) / 0.13f);
                else col = Color.Lerp(FavelaBombDefuseConfig.Hex("d6c3a8"), FavelaBombDefuseConfig.SkyTop, (t - 0.66f) / 0.34f);
                // All four columns share a colour, so only the vertical gradient shows.
                for (int x = 0; x < 4; x++) px[y * 4 + x] = col;
            }
            tex.SetPixels(px);
            // Uploads without mipmaps and keeps the pixels readable.
            tex.Apply(false, false);
            Shader sh = Shader.Find("Skybox/Panoramic");
            // Each texture property below is set only when the found shader declares it, so either
            // shader can be used.
            if (sh == null) sh = Shader.Find("Skybox/6 Sided");
            skyboxMat = new Material(sh);
            skyboxMat.name = "FavelaBombDefuse_Skybox";
            if (skyboxMat.HasProperty("_MainTex")) skyboxMat.SetTexture("_MainTex", tex);
            if (skyboxMat.HasProperty("_Tex")) skyboxMat.SetTexture("_Tex", tex);
            if (skyboxMat.HasProperty("_Exposure")) skyboxMat.SetFloat("_Exposure", 1.1f);
            return skyboxMat;
        }

        // ----------------------------------------------------- mesh helpers

        // A box with real uv tiling: textures repeat every `tile` metres so a
        // long wall never stretches one texture over itself.
        private static Mesh BoxMesh(float w, float h, float d, float tile)
        {
            // A non-positive tile would divide by zero in Face, so it becomes 1.
            if (tile <= 0f) tile = 1f;
            float hx = w * 0.5f, hy = h * 0.5f, hz = d * 0.5f;
            // Each of the six faces gets four vertices of its own, which gives flat normals and
            // independent uvs: 24 vertices and 36 indices in total.
            Vector3[] v = new Vector3[24];
            Vector3[] n = new Vector3[24];
            Vector2[] uv = new Vector2[24];
            int[] tris = new int[36];
            // uExtent and vExtent are the metre lengths of du and dv, so the uvs count texture
            // repeats.
            Face(v, n, uv, 0, new Vector3(hx, -hy, hz), new Vector3(0, 0, -d), new Vector3(0, h, 0), new Vector3(1, 0, 0), d, h, tile);
            Face(v, n, uv, 4, new Vector3(-hx, -hy, -hz), new Vector3(0, 0, d), new Vector3(0, h, 0), new Vector3(-1, 0, 0), d, h, tile);
            Face(v, n, uv, 8, new Vector3(-hx, hy, -hz), new Vector3(0, 0, d), new Vector3(w, 0, 0), new Vector3(0, 1, 0), d, w, tile);
            Face(v, n, uv, 12, new Vector3(-hx, -hy, -hz), new Vector3(w, 0, 0), new Vector3(0, 0, d), new Vector3(0, -1, 0), w, d, tile);
            Face(v, n, uv, 16, new Vector3(-hx, -hy, hz), new Vector3(w, 0, 0), new Vector3(0, h, 0), new Vector3(0, 0, 1), w, h, tile);
            Face(v, n, uv, 20, new Vector3(-hx, -hy, -hz), new Vector3(0, h, 0), new Vector3(w, 0, 0), new Vector3(0, 0, -1), h, w, tile);
            for (int f = 0; f < 6; f++)
            {
                int bi = f * 4, ti = f * 6;
                // Two triangles per face, (0,1,2) and (0,2,3), over that face's four vertices.
                tris[ti] = bi; tris[ti + 1] = bi + 1; tris[ti + 2] = bi + 2;
                tris[ti + 3] = bi; tris[ti + 4] = bi + 2; tris[ti + 5] = bi + 3;
            }
            Mesh m = new Mesh();
            m.vertices = v; m.normals = n; m.uv = uv; m.triangles = tris;
            m.RecalculateBounds();
            return m;
        }

        private static void Face(Vector3[] v, Vector3[] n, Vector2[] uv, int i, Vector3 origin, Vector3 du, Vector3 dv, Vector3 normal, float uExtent, float vExtent, float tile)
        {
            v[i] = origin; v[i + 1] = origin + du; v[i + 2] = origin + du + dv; v[i + 3] = origin + dv;
            n[i] = normal; n[i + 1] = normal; n[i + 2] = normal; n[i + 3] = normal;
            // Example: a 12 m edge with a 2 m tile gives u from 0 to 6, or six repeats.
            float a = uExtent / tile, b = vExtent / tile;
            uv[i] = new Vector2(0, 0); uv[i + 1] = new Vector2(a, 0); uv[i + 2] = new Vector2(a, b); uv[i + 3] = new Vector2(0, b);
        }

        private static void Apply(Mesh mesh, Matrix4x4 m)
        {
            // Reads the vertex and normal arrays, transforms them and writes them back, since
            // changes only reach the mesh on assignment.
            Vector3[] vs = mesh.vertices;
            Vector3[] ns = mesh.normals;
            for (int i = 0; i < vs.Length; i++)
            {
                vs[i] = m.MultiplyPoint3x4(vs[i]);
                // MultiplyVector ignores translation; with scale fixed at one by AddBox, the
                // normals stay unit length.
                ns[i] = m.MultiplyVector(ns[i]);
            }
            mesh.vertices = vs;
            mesh.normals = ns;
            mesh.RecalculateBounds();
        }

        // ------------------------------------------------------------ types

        private struct Col
        {
            /// <summary>
            /// After PushCollider, x0, y0 and z0 are the minimum corner and x1, y1 and z1 the
            /// maximum.
            /// </summary>
            public float x0;
            public float y0;
            public float z0;
            public float x1;
            public float y1;
            public float z1;
        }

        /// <summary>
        /// A rectangle on terrace height y, fed into the keep rects.
        /// </summary>
        private struct Corridor
        {
            public float y;
            public float x0;
            public float x1;
            public float z0;
            public float z1;
        }

        /// <summary>
        /// zb is where the top step meets the upper level; the flight extends n * STEP_RUN along +z
        /// from there, on the lower terrace.
        /// </summary>
        private struct Flight
        {
            public float x0;
            public float x1;
            public float zb;
            public float yLow;
            public float yHigh;
        }

        private struct KeepRect
        {
            /// <summary>
            /// Compared to a terrace's y with Mathf.Approximately, so it must hold one of the
            /// terrace heights.
            /// </summary>
            public float y;
            public float x0;
            public float x1;
            public float z0;
            public float z1;
        }

        private struct Ramp
        {
            public float x0;
            public float x1;
            /// <summary>
            /// The high end; the low end lies at zTop + len.
            /// </summary>
            public float zTop;
            public float len;
            public float yLow;
            public float yHigh;
        }
    }
}

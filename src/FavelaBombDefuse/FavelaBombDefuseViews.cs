/*
 * Provides debug views of the built map: a fixed bird's-eye camera, a GL wireframe pass and flat
 * per-renderer colours. SetAerial saves the camera's local pose and field of view, moves it to a
 * fixed world pose, shows an overlay of sites, spawns and routes, and disables player control.
 * Turning the aerial view off restores those saved values. The draw-call view swaps
 * sharedMaterials on the world's "world-" and "props-" renderers for temporary unlit materials,
 * and records enough to undo the swap. Wireframe only sets a flag, which OnPreRender and
 * OnPostRender turn into GL.wireframe around this camera's rendering.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace FavelaBombDefuse {
  // Makes the layout testable without deploying: a high top-down aerial view, a screen-space
  // wireframe and a draw-call visualizer. This component owns the actual camera/render state.
  [DisallowMultipleComponent]
  public class FavelaBombDefuseViews : MonoBehaviour {
    /// <summary>
    /// If left unset, Awake falls back first to a Camera on this object, then to Camera.main.
    /// </summary>
    public Camera cam;
    public FavelaBombDefuseWorld world;
    public FavelaBombDefusePlayerController player;

    /// <summary>
    /// Current state of each view. The Set methods compare against these flags, so changing them
    /// directly skips the camera and material work.
    /// </summary>
    public bool aerial;
    public bool wireframe;
    public bool drawCalls;

    // Where the aerial view sits, and where it looks: a steep downward gaze so the camera
    // lands on the map centre instead of a side elevation.
    public static readonly Vector3 AerialPosition = new Vector3(0, 88f, -44f);
    public static readonly Vector3 AerialTarget = new Vector3(0, 2f, 0);
    public const float AerialFov = 55f;

    /// <summary>
    /// Built once on first aerial use and then only shown or hidden.
    /// </summary>
    Transform overlay;       // mission overlay drawn only during the aerial view
    float savedFov = 72f;
    /// <summary>
    /// Saved as local values, so restoring puts the camera back relative to its parent rather than
    /// at a fixed world spot.
    /// </summary>
    Vector3 savedLocalPos;
    Quaternion savedLocalRot;
    /// <summary>
    /// These three lists are parallel: entry i of each belongs to the same swapped renderer.
    /// </summary>
    readonly List<Renderer> swapped = new List<Renderer>();
    readonly List<Material[]> swappedOriginals = new List<Material[]>();
    readonly List<Material> tempMaterials = new List<Material>();

    void Awake() {
      if (cam == null) cam = GetComponent<Camera>();
      if (cam == null) cam = Camera.main;
      if (cam != null) savedFov = cam.fieldOfView;
    }

    // ------------------------------------------------------------------ wireframe (screen overlay)
    void OnPreRender() { if (wireframe) GL.wireframe = true; }
    void OnPostRender() { if (wireframe) GL.wireframe = false; }
    /// <summary>
    /// Clears the global wireframe state so a disabled component cannot leave it on for later
    /// rendering.
    /// </summary>
    void OnDisable() { GL.wireframe = false; }

    // ------------------------------------------------------------------ aerial view
    public bool SetAerial(bool value) {
      // For the same value, this only re-syncs the overlay's visibility; the camera is not moved
      // again.
      if (value == aerial) {
        if (overlay != null) overlay.gameObject.SetActive(aerial);
        return aerial;
      }
      aerial = value;
      if (cam == null) cam = Camera.main;
      // With no camera, the flag still flips, but the camera, overlay and player control are left
      // as they are.
      if (cam == null) return aerial;

      if (aerial) {
        // The pose must be captured before the lines below overwrite it, or the restore would
        // return to the aerial pose.
        savedLocalPos = cam.transform.localPosition;
        savedLocalRot = cam.transform.localRotation;
        savedFov = cam.fieldOfView;
        BuildOverlay();
        if (overlay != null) overlay.gameObject.SetActive(true);
        // World-space position and rotation are set, whereas the restore writes local values.
        cam.transform.position = AerialPosition;
        cam.transform.rotation = Quaternion.LookRotation((AerialTarget - AerialPosition).normalized, Vector3.up);
        cam.fieldOfView = AerialFov;
        if (player != null) player.SetControlEnabled(false);
      } else {
        if (overlay != null) overlay.gameObject.SetActive(false);
        cam.transform.localPosition = savedLocalPos;
        cam.transform.localRotation = savedLocalRot;
        cam.fieldOfView = savedFov;
        if (player != null) player.SetControlEnabled(true);
      }
      Debug.Log("[FavelaBombDefuse] aerial view " + (aerial ? "on" : "off"));
      return aerial;
    }

    public bool ToggleAerial() { return SetAerial(!aerial); }

    // ------------------------------------------------------------------ wireframe
    public bool SetWireframe(bool value) {
      wireframe = value;
      // When the colour view is on, the swap is redone. ApplyDrawCallMaterials first restores the
      // originals and destroys the old temporary materials.
      if (drawCalls) ApplyDrawCallMaterials();
      Debug.Log("[FavelaBombDefuse] wireframe " + (wireframe ? "on" : "off"));
      return wireframe;
    }

    public bool ToggleWireframe() { return SetWireframe(!wireframe); }

    // ------------------------------------------------------------------ draw-call colours
    public bool SetDrawCallColors(bool value) {
      // Repeating the current state returns at once without touching any materials.
      if (value == drawCalls) return drawCalls;
      drawCalls = value;
      if (drawCalls) ApplyDrawCallMaterials();
      else RestoreMaterials();
      Debug.Log("[FavelaBombDefuse] draw-call colour view " + (drawCalls ? "on" : "off"));
      return drawCalls;
    }

    public bool ToggleDrawCallColors() { return SetDrawCallColors(!drawCalls); }

    // Exclude renderers that belong to the overlay/wires/bomb-proxy, so the draw-call view
    // reflects only the static world.
    static bool IsOverlayOrProxy(Renderer r) {
      // Walks from the renderer through every ancestor, so anything under an object with one of
      // these names is excluded.
      for (Transform t = r.transform; t != null; t = t.parent) {
        if (t.name == "Overlay" || t.name == "Wires" || t.name == "Bomb") return true;
      }
      return false;
    }

    List<Renderer> CollectWorldRenderers() {
      var list = new List<Renderer>();
      if (world == null || world.builtRoot == null) return list;
      // The true argument includes inactive children.
      var all = world.builtRoot.GetComponentsInChildren<Renderer>(true);
      for (int i = 0; i < all.Length; i++) {
        var r = all[i];
        if (r is LineRenderer) continue;
        if (IsOverlayOrProxy(r)) continue;
        // Only the "world-" and "props-" objects are coloured; each gets its own hue.
        if (r.gameObject.name.StartsWith("world-") || r.gameObject.name.StartsWith("props-")) list.Add(r);
      }
      return list;
    }

    void ApplyDrawCallMaterials() {
      RestoreMaterials();
      var renderers = CollectWorldRenderers();
      // Temporary unlit materials; RestoreMaterials destroys them again when the scene's
      // materials are put back.
      var shader = Shader.Find("Unlit/Color") ?? Shader.Find("Legacy Shaders/Diffuse");
      for (int i = 0; i < renderers.Count; i++) {
        // The hue steps by the golden-ratio fraction, so neighbours differ strongly. For example,
        // i=0 gives 0.11, i=1 gives 0.728 and i=2 gives 0.346 after wrapping.
        float hue = Mathf.Repeat(0.11f + i * 0.61803398875f, 1f);
        var m = new Material(shader) { name = "FavelaBombDefuse_drawcall_" + i };
        var col = Color.HSVToRGB(hue, 0.68f, 0.72f);
        m.color = col;
        if (m.HasProperty("_Color")) m.SetColor("_Color", col);
        swapped.Add(renderers[i]);
        // The renderer's original array is recorded so RestoreMaterials can assign it back.
        swappedOriginals.Add(renderers[i].sharedMaterials);
        tempMaterials.Add(m);
        // Every material slot gets the same colour, and the array keeps its original length so
        // each submesh still has a material.
        var mats = new Material[renderers[i].sharedMaterials.Length];
        for (int k = 0; k < mats.Length; k++) mats[k] = m;
        renderers[i].sharedMaterials = mats;
      }
    }

    void RestoreMaterials() {
      for (int i = 0; i < swapped.Count; i++) {
        // Renderers destroyed since the swap are skipped.
        if (swapped[i] != null) swapped[i].sharedMaterials = swappedOriginals[i];
      }
      swapped.Clear(); swappedOriginals.Clear();
      for (int i = 0; i < tempMaterials.Count; i++) {
        // Only the temporary materials are destroyed; the restored originals are untouched.
        if (tempMaterials[i] != null) Destroy(tempMaterials[i]);
      }
      tempMaterials.Clear();
    }

    // ------------------------------------------------------------------ aerial overlay
    void BuildOverlay() {
      // Once built, the overlay is reused, so later changes to the world's sites or routes are not
      // redrawn.
      if (overlay != null) return;
      if (world == null) world = GetComponentInParent<FavelaBombDefuseWorld>();
      if (world == null) { Debug.LogWarning("[FavelaBombDefuse] aerial overlay needs the world reference."); return; }

      var go = new GameObject("Overlay");
      overlay = go.transform;
      // It is parented under the built root when one exists. Its name "Overlay" keeps its
      // renderers out of the draw-call view.
      overlay.SetParent(world.builtRoot != null ? world.builtRoot : null, false);
      overlay.position = Vector3.zero;
      overlay.rotation = Quaternion.identity;

      AddSite(world.siteA, FavelaBombDefuseConfig.SiteAColor);
      AddSite(world.siteB, FavelaBombDefuseConfig.SiteBColor);
      // The attacker pad uses the route A colour and the defender pad uses the site B colour.
      AddSpawn(world.attackSpawn.pos, "ATACANTE", FavelaBombDefuseConfig.RouteAColor);
      AddSpawn(world.defendSpawn.pos, "DEFENSOR", FavelaBombDefuseConfig.SiteBColor);

      if (world.routes != null)
        for (int i = 0; i < world.routes.Length; i++) AddRoute(world.routes[i]);

      // Hidden by default; SetAerial shows it while the bird's-eye view is on.
      overlay.gameObject.SetActive(false);
    }

    void AddSite(FavelaSite site, Color color) {
      // A translucent footprint disc plus a crisp ring so the two sites read at a glance.
      var disc = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
      disc.name = "SiteDisc_" + site.id;
      disc.transform.SetParent(overlay, false);
      disc.transform.position = site.center + new Vector3(0, 0.06f, 0);
      disc.transform.localScale = new Vector3(site.radius * 2, 0.02f, site.radius * 2);
      var dc = disc.GetComponent<Collider>();
      // The primitive's collider is removed so the overlay does not change physics.
      if (dc != null) Destroy(dc);
      var dm = disc.GetComponent<MeshRenderer>();
      dm.sharedMaterial = OverlayMaterial(color, 0.18f);

      var ring = new GameObject("SiteRing_" + site.id);
      ring.transform.SetParent(overlay, false);
      var lr = ring.AddComponent<LineRenderer>();
      lr.useWorldSpace = true; lr.loop = true;
      lr.positionCount = 48; lr.startWidth = 0.55f; lr.endWidth = 0.55f;
      lr.shadowCastingMode = ShadowCastingMode.Off; lr.receiveShadows = false;
      lr.material = OverlayMaterial(color, 0.95f);
      // There are 48 evenly spaced points with loop closing the circle. They are raised 0.1, just
      // above the disc at 0.06.
      for (int i = 0; i < 48; i++) {
        float a = i / 48f * Mathf.PI * 2f;
        lr.SetPosition(i, site.center + new Vector3(Mathf.Cos(a) * site.radius, 0.1f, Mathf.Sin(a) * site.radius));
      }
      AddLabel("SITE " + site.id, new Vector3(site.center.x, site.center.y + 2.4f, site.center.z), color, 3f);
    }

    void AddSpawn(Vector3 pos, string label, Color color) {
      var go = new GameObject("SpawnPad");
      go.transform.SetParent(overlay, false);
      var lr = go.AddComponent<LineRenderer>();
      lr.useWorldSpace = true; lr.loop = true;
      lr.positionCount = 40; lr.startWidth = 0.4f; lr.endWidth = 0.4f;
      lr.shadowCastingMode = ShadowCastingMode.Off; lr.receiveShadows = false;
      lr.material = OverlayMaterial(color, 0.9f);
      // This is a 40-point ring of radius 2.1 around the spawn position.
      for (int i = 0; i < 40; i++) {
        float a = i / 40f * Mathf.PI * 2f;
        lr.SetPosition(i, pos + new Vector3(Mathf.Cos(a) * 2.1f, 0.08f, Mathf.Sin(a) * 2.1f));
      }
      AddLabel(label, pos + new Vector3(0, 2.2f, 0), color, 3.2f);
    }

    void AddRoute(FavelaRoute route) {
      // Routes with no points or only one point draw nothing.
      if (route.points == null || route.points.Length < 2) return;
      var go = new GameObject("Route_" + route.id);
      go.transform.SetParent(overlay, false);
      var lr = go.AddComponent<LineRenderer>();
      lr.useWorldSpace = true;
      lr.positionCount = route.points.Length;
      lr.startWidth = 0.42f; lr.endWidth = 0.42f;
      lr.shadowCastingMode = ShadowCastingMode.Off; lr.receiveShadows = false;
      lr.material = OverlayMaterial(route.color, 0.95f);
      // Points are lifted 0.7 so the line stays visible above the ground they follow.
      for (int i = 0; i < route.points.Length; i++) lr.SetPosition(i, route.points[i] + new Vector3(0, 0.7f, 0));
    }

    void AddLabel(string text, Vector3 pos, Color color, float size) {
      var go = new GameObject("Label_" + text);
      go.transform.SetParent(overlay, false);
      go.transform.position = pos;
      var tm = go.AddComponent<TextMesh>();
      tm.text = text;
      tm.color = color;
      tm.characterSize = 0.5f;
      tm.fontSize = 64;
      tm.anchor = TextAnchor.MiddleCenter;
      tm.alignment = TextAlignment.Center;
      // If the built-in font is missing, the TextMesh keeps its default font and material.
      var font = Resources.GetBuiltinResource<Font>("Arial.ttf");
      if (font != null) {
        tm.font = font;
        var mr = go.GetComponent<MeshRenderer>();
        if (mr != null) mr.sharedMaterial = font.material;
      }
      go.transform.localScale = Vector3.one * size;
      // A 90-degree turn about X lays the text flat, facing up towards the aerial camera.
      go.transform.rotation = Quaternion.Euler(90f, 0f, 0f);   // lie flat, readable from above
    }

    /// <summary>
    /// Each call creates a new material that the overlay objects use. These materials are not
    /// tracked in tempMaterials.
    /// </summary>
    static Material OverlayMaterial(Color color, float alpha) {
      var shader = Shader.Find("Unlit/Color") ?? Shader.Find("Standard");
      var m = new Material(shader) { name = "FavelaBombDefuse_overlay" };
      var c = new Color(color.r, color.g, color.b, alpha);
      m.color = c;
      if (m.HasProperty("_Color")) m.SetColor("_Color", c);
      // For translucent colours a Sprites/Default material is returned instead, since it blends
      // alpha; the first material is then destroyed.
      if (alpha < 1f) {
        // If Sprites/Default is not found, the first material is returned with the alpha still
        // stored in its colour.
        var alpha_shader = Shader.Find("Sprites/Default");
        if (alpha_shader != null) { Destroy(m); return new Material(alpha_shader) { name = "FavelaBombDefuse_overlay_a", color = c }; }
      }
      return m;
    }
  }
}

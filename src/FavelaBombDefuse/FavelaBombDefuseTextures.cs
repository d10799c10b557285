using System.Collections.Generic;
using UnityEngine;

namespace FavelaBombDefuse {
  // Procedural, tiling surface textures for the Favela Bomb Defuse map. Pure code, no PNGs:
  //   - bricks: an orange brick grid (alternating offset rows, mortar lines)
  //   - metalSheets: a vertical sheet-metal roll + scattered rust flecks
  //   - wood (doors): wood grain via a sine wave bent by a second sine
  //   - plain facades / concrete / asphalt: subtle mottling + speckle
  // Every surface carries a normal map derived from its luminance, so the bricks and mortar
  // and sheet-metal seams stand out under lighting.
  public static class FavelaBombDefuseTextures {
    static readonly Dictionary<string, Color> BaseColours = new Dictionary<string, Color> {
      { "brick", FavelaBombDefuseConfig.Hex("b1643f") },
      { "brickDark", FavelaBombDefuseConfig.Hex("8a4a31") },
      { "concrete", FavelaBombDefuseConfig.Hex("a8a49b") },
      { "ground", FavelaBombDefuseConfig.Hex("b9a184") },
      { "asphalt", FavelaBombDefuseConfig.Hex("585b5e") },
      { "plasterPink", FavelaBombDefuseConfig.Hex("e0a3a6") },
      { "plasterBlue", FavelaBombDefuseConfig.Hex("8fb6d6") },
      { "plasterYellow", FavelaBombDefuseConfig.Hex("e6cf8c") },
      { "plasterGreen", FavelaBombDefuseConfig.Hex("a2c39a") },
      { "plasterTeal", FavelaBombDefuseConfig.Hex("86c2bd") },
      { "metalSheet", FavelaBombDefuseConfig.Hex("9aa1a6") },
      { "wood", FavelaBombDefuseConfig.Hex("9c7247") }
    };

    // Deterministic PRNG so the textures are identical every run / rebuild.
    public struct Rng {
      uint a;
      public Rng(uint seed) { a = seed; }
      // mulberry32 (non-negative), returning a value in [0, 1).
      public float Next() {
        unchecked {
          a += 0x6D2B79F5u;
          uint t = a;
          t = (t ^ (t >> 15)) * (1u | t);
          t ^= t + (t ^ (t >> 7)) * (61u | t);
          return (t ^ (t >> 14)) / 4294967296.0f;
        }
      }
      public float Range(float min, float max) { return min + (max - min) * Next(); }
    }

    // Build a lit material per surface key, each with its own tiled albedo texture +
    // matching normal map (these map areas can be large, so we tile rather than stretch one
    // image). Every call builds new materials.
    public static Dictionary<string, Material> Build() {
      var materials = new Dictionary<string, Material>();
      var shader = Shader.Find("Standard") ?? Shader.Find("Legacy Shaders/Diffuse");
      if (shader == null) {
        Debug.LogError("[FavelaBombDefuse] No usable lit shader found (Standard / Legacy Diffuse).");
        return materials;
      }
      foreach (var key in FavelaBombDefuseConfig.MaterialKeys) {
        // Higher-detail textures (and mipmaps + anisotropic) so surface detail reads
        // instead of as a 128px smear once the ground is up close.
        bool detailed = key == "brick" || key == "brickDark" || key == "metalSheet" || key == "wood";
        int size = detailed ? 256 : 128;
        var col = BaseColours.ContainsKey(key) ? BaseColours[key] : Color.grey;
        var tex = MakeColour(key, size, col);
        var normal = MakeNormal(tex, key == "metalSheet" ? 1.4f : 0.8f);
        var mat = new Material(shader);
        mat.name = "FavelaBombDefuse_" + key;
        mat.mainTexture = tex;
        mat.mainTextureScale = Vector2.one;                 // set per-renderer to tile real-world
        if (mat.HasProperty("_MainTex")) mat.SetTexture("_MainTex", tex);
        if (mat.HasProperty("_BumpMap")) { mat.SetTexture("_BumpMap", normal); mat.EnableKeyword("_NORMALMAP"); }
        if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", SmoothnessFor(key));
        if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", key == "metalSheet" ? 0.55f : 0f);
        materials[key] = mat;
      }
      return materials;
    }

    static float SmoothnessFor(string key) {
      switch (key) {
        case "metalSheet": return 0.55f;
        case "asphalt": return 0.18f;      // damp tarmac reads
        case "concrete": return 0.22f;
        case "ground": return 0.12f;
        case "wood": return 0.25f;
        default: return 0.2f;
      }
    }

    static Texture2D MakeColour(string key, int size, Color baseCol) {
      var tex = new Texture2D(size, size, TextureFormat.RGBA32, true) {
        name = "FavelaBombDefuse_" + key + "_Albedo",
        wrapMode = TextureWrapMode.Repeat,
        filterMode = FilterMode.Trilinear,
        anisoLevel = 4
      };
      // The seed depends only on key length, so keys of equal length share a noise sequence; e.g.
      // "brick" and "metalSheet" differ, but "plasterPink" and "plasterBlue" get identical
      // mottling and speckles.
      var rng = new Rng(0x5EED1Au + (uint)(key.Length * 7919));
      var pixels = new Color[size * size];

      if (key == "brick" || key == "brickDark") {
        const int rows = 8;
        int cols = 4;
        // At 256 px that gives 32 px rows and 64 px bricks.
        float rowHeight = (float)size / rows;       // a repeating unit is 4 long × 8 tall bricks
        float brickLength = (float)size / cols;
        Color mortar = key == "brick" ? FavelaBombDefuseConfig.Hex("cfc6b4") : FavelaBombDefuseConfig.Hex("8c8578");
        for (int y = 0; y < size; y++) {
          int row = Mathf.FloorToInt(y / rowHeight);
          // Odd rows shift by half a brick length so vertical joints stagger between rows.
          float offset = (row % 2) == 0 ? 0 : brickLength * 0.5f;
          for (int x = 0; x < size; x++) {
            float u = Mathf.Repeat(x + offset, brickLength);
            // Mortar: a bed line at the start of each row plus the joints between bricks.
            bool isMortar = (y % Mathf.Max(1, Mathf.RoundToInt(rowHeight)) == 0) || u < size * 0.012f;
            float v = rng.Range(-0.06f, 0.06f);
            var c = isMortar ? mortar : baseCol;
            pixels[y * size + x] = Tint(c, v);
          }
        }
      } else if (key == "metalSheet") {
        for (int y = 0; y < size; y++) {
          for (int x = 0; x < size; x++) {
            // Eight whole sine periods across the width keep the ribs seamless when the texture
            // repeats.
            float rib = Mathf.Sin(((float)x / size) * Mathf.PI * 2 * 8); // 8 sheet-metal ribs
            // Two draws per pixel here, so the noise stream advances differently from the other
            // branches.
            float rust = rng.Next() < 0.04f ? rng.Range(0.35f, 0.75f) : 0;
            var c = Tint(baseCol, rib * 0.09f + rng.Range(-0.03f, 0.03f));
            if (rust > 0) c = Color.Lerp(c, FavelaBombDefuseConfig.Hex("7a4327"), rust * 0.5f);
            pixels[y * size + x] = c;
          }
        }
      } else if (key == "wood") {
        for (int y = 0; y < size; y++) {
          for (int x = 0; x < size; x++) {
            float grain = Mathf.Sin(x * 0.55f + Mathf.Sin(y * 0.11f) * 3.2f) * 0.5f + 0.5f;
            var c = Tint(baseCol, (grain - 0.5f) * 0.16f + rng.Range(-0.025f, 0.025f));
            pixels[y * size + x] = c;
          }
        }
      } else {
        // Plasters, ground, asphalt: soft mottling + dark/light speckle blotches (dark only on asphalt).
        for (int y = 0; y < size; y++)
          for (int x = 0; x < size; x++)
            pixels[y * size + x] = Tint(baseCol, rng.Range(-0.05f, 0.05f));
        // At least six blotches, so a 128 px texture gets 8 and a 256 px one gets 16.
        int speckles = Mathf.Max(6, size / 16);
        for (int i = 0; i < speckles; i++) {
          float px = rng.Range(0, size), py = rng.Range(0, size);
          float r = rng.Range(size * 0.05f, size * 0.22f);
          float a = rng.Range(0.04f, 0.12f);
          var c = key == "asphalt" ? Color.black
                : (rng.Next() < 0.5f ? Color.black : Color.white);
          // Blotches are clipped at the edges rather than wrapped, so speckles near a border show
          // a seam when tiled.
          int x0 = Mathf.Max(0, Mathf.FloorToInt(px - r)), x1 = Mathf.Min(size - 1, Mathf.CeilToInt(px + r));
          int y0 = Mathf.Max(0, Mathf.FloorToInt(py - r)), y1 = Mathf.Min(size - 1, Mathf.CeilToInt(py + r));
          for (int yy = y0; yy <= y1; yy++)
            for (int xx = x0; xx <= x1; xx++) {
              float d = Vector2.Distance(new Vector2(xx, yy), new Vector2(px, py));
              // Falloff is linear from full weight at the centre to zero at radius r, then scaled
              // by a, so a blotch shifts a pixel by at most 12%.
              float t = Mathf.Clamp01(1f - d / r);
              if (t <= 0) continue;
              pixels[yy * size + xx] = Color.Lerp(pixels[yy * size + xx], c, t * a);
            }
        }
      }
      tex.SetPixels(pixels);
      // Mipmaps are regenerated here; the texture stays readable because MakeNormal reads its
      // pixels afterwards.
      tex.Apply(true, false);
      return tex;
    }

    /// <summary>
    /// Alpha is forced to 1 so albedo textures never carry transparency.
    /// </summary>
    static Color Tint(Color c, float amount) {
      return new Color(
        Mathf.Clamp01(c.r + amount),
        Mathf.Clamp01(c.g + amount),
        Mathf.Clamp01(c.b + amount),
        1f);
    }

    // Tangent-space normal map from the albedo's luminance (central differences), tiling.
    // `strength` controls how dramatic the bump reads.
    static Texture2D MakeNormal(Texture2D src, float strength) {
      int w = src.width, h = src.height;
      var normal = new Texture2D(w, h, TextureFormat.RGBA32, true) {
        name = src.name + "_Normal",
        wrapMode = TextureWrapMode.Repeat,
        filterMode = FilterMode.Trilinear
      };
      var pixels = src.GetPixels();
      var result = new Color[pixels.Length];
      for (int y = 0; y < h; y++) {
        for (int x = 0; x < w; x++) {
          float l = Lum(pixels[Wrap(x - 1, w) + Wrap(y, h) * w]);
          float r = Lum(pixels[Wrap(x + 1, w) + Wrap(y, h) * w]);
          float d = Lum(pixels[Wrap(x, w) + Wrap(y - 1, h) * w]);
          float u = Lum(pixels[Wrap(x, w) + Wrap(y + 1, h) * w]);
          // The left-minus-right and down-minus-up order sets the bump direction; swapping either
          // sign inverts seams from grooves to ridges.
          Vector3 n = new Vector3((l - r) * strength, (d - u) * strength, 1).normalized;
          result[y * w + x] = new Color(n.x * 0.5f + 0.5f, n.y * 0.5f + 0.5f, n.z * 0.5f + 0.5f, 1f);
        }
      }
      normal.SetPixels(result);
      normal.Apply(true, false);
      return normal;
    }

    /// <summary>
    /// Rec. 601 luma weights.
    /// </summary>
    static float Lum(Color c) { return c.r * 0.299f + c.g * 0.587f + c.b * 0.114f; }

    static int Wrap(int v, int n) {
      // C# % keeps the sign of the dividend, so -1 % 256 is -1; adding n turns it into 255 so edge
      // samples wrap to the opposite side.
      int m = v % n;
      return m < 0 ? m + n : m;
    }
  }
}

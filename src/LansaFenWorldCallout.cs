/*
 * Keeps a TextMesh drawn with its own material built from an assigned shader, points that material
 * at the font's current atlas texture, and scales the object uniformly so the text fits within a
 * maximum world size. Enabling, Initialize and font atlas rebuilds all go through RefreshAtlas,
 * which sets a flag. LateUpdate then measures the text and applies the scale once. Disabling
 * destroys the material.
 */
using UnityEngine;

[ExecuteAlways]
[DisallowMultipleComponent]
[RequireComponent(typeof(TextMesh))]
public sealed class LansaFenWorldCallout : MonoBehaviour {
    [SerializeField]
    private Shader textShader;
    [SerializeField]
    private Vector2 maximumSize = new Vector2(4.8f, 0.85f);

    private TextMesh _text;
    private MeshRenderer _renderer;
    private Material _material;
    private bool _needsFit;

    public void Initialize(Shader shader) {
        textShader = shader;
        RefreshAtlas();
    }

    private void OnEnable() {
        Font.textureRebuilt += OnFontTextureRebuilt;
        RefreshAtlas();
    }

    private void OnDisable() {
        Font.textureRebuilt -= OnFontTextureRebuilt;
        if (_material == null) {
            return;
        }

        if (_renderer != null && _renderer.sharedMaterial == _material) {
            _renderer.sharedMaterial = null;
        }
        if (Application.isPlaying) {
            Destroy(_material);
        } else {
            DestroyImmediate(_material);
        }
        _material = null;
    }

    private void OnFontTextureRebuilt(Font font) {
        if (_text != null && _text.font == font) {
            RefreshAtlas();
        }
    }

    private void RefreshAtlas() {
        if (_text == null) {
            _text = GetComponent<TextMesh>();
        }
        if (_renderer == null) {
            _renderer = GetComponent<MeshRenderer>();
        }
        // Returns without creating anything until a font and shader exist, so a later Initialize
        // call can supply the shader.
        if (_text == null || _renderer == null || _text.font == null || textShader == null) {
            return;
        }
        if (_material == null) {
            _material = new Material(textShader) {
                name = "LansaFen Callout (temporary)",
                hideFlags = HideFlags.HideAndDontSave
            };
        }

        // Rebuilding a font atlas replaces its texture, so it is copied again on each refresh.
        _material.mainTexture = _text.font.material.mainTexture;
        _renderer.sharedMaterial = _material;
        _needsFit = true;
    }

    private void LateUpdate() {
        if (!_needsFit || _renderer == null) {
            return;
        }

        Quaternion rotation = transform.rotation;
        Vector3 scale = transform.localScale;
        // Measures at unit scale and identity rotation so the bounds give the text's own size; the
        // rotation is put back afterwards.
        transform.localScale = Vector3.one;
        transform.rotation = Quaternion.identity;
        Vector3 size = _renderer.bounds.size;
        transform.rotation = rotation;
        // Near-empty bounds, for example with no text, restore the old scale and leave the flag
        // set so the fit is tried again next frame.
        if (size.x <= 0.001f || size.y <= 0.001f) {
            transform.localScale = scale;
            return;
        }

        // The tighter axis wins: text 9.6 by 0.5 gives min(4.8/9.6, 0.85/0.5) = min(0.5, 1.7) =
        // 0.5.
        float fit = Mathf.Min(maximumSize.x / size.x, maximumSize.y / size.y);
        transform.localScale = Vector3.one * fit;
        _needsFit = false;
    }
}

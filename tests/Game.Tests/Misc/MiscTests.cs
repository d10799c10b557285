/*
 * Checks three engine helpers in the Misc scene. A world callout builds its own material from the
 * font atlas and fits its text to a fixed width. A material factory caches one unsaved material
 * per shader and destroys them on dispose. A size checker measures the skinned meshes under an
 * object. Destruction is asserted with == null after a frame, because Unity destroys objects at
 * the end of the frame and its overloaded equality then reports them as null.
 */
using System;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;
using ZENDAVOEditor;

namespace Game.Tests.Misc
{
    public class MiscTests : EngineTest
    {
        public MiscTests() { Boot("Misc"); }

        [Fact]
        public void CalloutUsesTheFontAtlasAndScalesTheTextIntoItsBox()
        {
            var font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            var callout = new GameObject("Callout").AddComponent<LansaFenWorldCallout>();
            var text = callout.GetComponent<TextMesh>();
            var renderer = callout.GetComponent<MeshRenderer>();
            text.font = font;
            text.text = "PONTO DE ENCONTRO - BARRACAO";
            callout.Initialize(Shader.Find("GUI/Text Shader"));
            Frames(1);

            Assert.Equal("LansaFen Callout (temporary)", renderer.sharedMaterial.name);
            Assert.Same(font.material.mainTexture, renderer.sharedMaterial.mainTexture);
            // The text is scaled so its width is 4.8 units, and its height stays within 0.85.
            var size = renderer.bounds.size;
            Assert.Equal(4.8f, size.x, 3);
            Assert.True(size.y <= 0.85f);

            // New glyphs rebuild the atlas: the label takes the new one and fits the text again.
            var oldAtlas = font.material.mainTexture;
            // Longer text with glyphs not yet in the atlas forces a rebuild, yet the width comes
            // out at 4.8 again, so the text is scaled down to fit.
            text.text = "Becão da Laje, rota central: 2 minutos";
            Frames(1);
            Assert.NotSame(oldAtlas, font.material.mainTexture);
            Assert.Same(font.material.mainTexture, renderer.sharedMaterial.mainTexture);
            Assert.Equal(4.8f, renderer.bounds.size.x, 3);

            // Disabled, it lets go of its material and destroys it.
            var material = renderer.sharedMaterial;
            callout.enabled = false;
            Frames(1);
            Assert.Null(renderer.sharedMaterial);
            Assert.True(material == null);
        }

        [Fact]
        public void MaterialFactoryKeepsOneMaterialPerShaderAndDestroysThem()
        {
            var factory = new MaterialFactory();
            var material = factory.Get("Unlit/Texture");
            // A second Get for the same shader returns the cached instance, and a different shader
            // gets its own material.
            Assert.Same(material, factory.Get("Unlit/Texture"));
            Assert.Equal("PostFX - Texture", material.name);
            Assert.Equal(HideFlags.DontSave, material.hideFlags);
            Assert.NotSame(material, factory.Get("Unlit/Color"));
            // An unknown shader throws instead of returning null, and the message carries the
            // shader name.
            var error = Assert.Throws<ArgumentException>(() => factory.Get("Hidden/Post FX/Missing"));
            Assert.Equal("Shader not found (Hidden/Post FX/Missing)", error.Message);

            factory.Dispose();
            Frames(1);
            Assert.True(material == null);
            // Dispose empties the cache, so asking for the same shader afterwards builds a new
            // material.
            Assert.NotSame(material, factory.Get("Unlit/Texture"));
        }

        [Fact]
        public void MeshSizeCheckerMeasuresTheChildSkinnedMeshes()
        {
            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshFilter>().sharedMesh;
            var checker = new GameObject("Soldier").AddComponent<MeshSizeChecker>();
            checker.transform.position = new Vector3(3, 0, 0);
            // The body is 1.8 tall and centred at 0.9, so it spans 0 to 1.8. The helmet is 0.3
            // tall and centred at 1.95, so it spans 1.8 to 2.1. The combined height is therefore
            // 2.1, and because both sit under the checker at x=3, the bounds centre is at x=3.
            foreach (var (name, pos, scale) in new[] { ("Body", new Vector3(0, 0.9f, 0), new Vector3(0.5f, 1.8f, 0.3f)), ("Helmet", new Vector3(0, 1.95f, 0), new Vector3(0.3f, 0.3f, 0.3f)) })
            {
                var part = new GameObject(name);
                part.transform.SetParent(checker.transform, false);
                part.transform.localPosition = pos;
                part.transform.localScale = scale;
                part.AddComponent<SkinnedMeshRenderer>().sharedMesh = cube;
            }

            checker.Check();
            Assert.Equal(2.1f, checker.Height, 3);
            Assert.Equal(3f, checker.bounds.center.x, 3);
        }
    }
}

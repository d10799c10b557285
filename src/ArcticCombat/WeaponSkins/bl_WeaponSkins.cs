using UnityEngine;

namespace ArcticCombat.WeaponSkins
{
    /// <summary>
    /// Helper estático para gerenciar skins de armas.
    /// Gerencia seleção persistente via PlayerPrefs e aplicação de materiais.
    /// </summary>
    public static class bl_WeaponSkins
    {
        /// <summary>
        /// There is one key per gun; gun 12 is stored under "ac.weaponskin.12". Changing this
        /// format stops existing choices from being read.
        /// </summary>
        private const string KeyFormat = "ac.weaponskin.{0}";

        /// <summary>
        /// Recupera o índice da skin equipada para uma arma (salvo em PlayerPrefs).
        /// Retorna o índice da skin padrão (IsDefault) se não estiver salvo.
        /// </summary>
        /// <param name="gunID">ID da arma</param>
        public static int GetEquippedIndex(int gunID)
        {
            // An unsaved gun reads the index of its IsDefault skin (the first skin when none is
            // marked, or 0 without a database).
            var db = bl_WeaponSkinDatabase.Instance;
            int defaultIndex = db != null ? db.GetIndexOf(gunID, db.GetDefaultSkin(gunID)) : 0;
            return PlayerPrefs.GetInt(string.Format(KeyFormat, gunID), defaultIndex);
        }

        /// <summary>
        /// Salva o índice da skin equipada para uma arma em PlayerPrefs.
        /// </summary>
        public static void SetEquippedIndex(int gunID, int index)
        {
            PlayerPrefs.SetInt(string.Format(KeyFormat, gunID), index);
            // This writes to disk on every selection, so avoid calling it in a per-frame loop.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Obtém o material da skin atualmente equipada.
        /// Retorna null se não houver skin equipada.
        /// </summary>
        /// <param name="gunID">ID da arma</param>
        /// <param name="thirdPerson">Se verdadeiro, retorna material para visão de terceira pessoa</param>
        public static Material GetEquippedMaterial(int gunID, bool thirdPerson = false)
        {
            var db = bl_WeaponSkinDatabase.Instance;
            if (db == null)
                return null;

            int index = GetEquippedIndex(gunID);
            var skin = db.GetSkinByIndex(gunID, index);

            if (skin == null)
                return null;

            return skin.GetMaterial(thirdPerson);
        }

        /// <summary>
        /// Aplica um material a todos os renderers especificados.
        /// Ignora particle systems, trails e line renderers (VFX).
        /// </summary>
        /// <param name="gun">A arma sendo modificada</param>
        /// <param name="camo">Material a aplicar</param>
        /// <param name="targets">Array de renderers para aplicar material</param>
        public static void Apply(bl_Gun gun, Material camo, Renderer[] targets)
        {
            // A null material or renderer array leaves everything unchanged.
            if (camo == null || targets == null)
                return;

            foreach (var renderer in targets)
            {
                if (renderer == null)
                    continue;

                // Ignorar VFX
                if (renderer is ParticleSystemRenderer ||
                    renderer is TrailRenderer ||
                    renderer is LineRenderer)
                    continue;

                // Aplicar material em todos os slots
                var materials = renderer.sharedMaterials;
                // Every slot receives the same material, so a multi-material mesh loses its other
                // materials.
                for (int i = 0; i < materials.Length; i++)
                {
                    materials[i] = camo;
                }
                renderer.sharedMaterials = materials;
            }
        }

        /// <summary>
        /// Aplica a skin salva localmente a uma arma.
        /// Usado por bl_WeaponSkinApplier quando a arma é equipada.
        /// </summary>
        /// <param name="gun">A arma</param>
        /// <param name="targets">Renderers para aplicar material</param>
        /// <param name="thirdPerson">Se verdadeiro, usa CamoThirdPerson</param>
        public static void ApplySelected(bl_Gun gun, Renderer[] targets, bool thirdPerson = false)
        {
            if (gun == null || targets == null)
                return;

            var material = GetEquippedMaterial(gun.GunID, thirdPerson);
            // With no database, no skins for this gun or a null material, the current materials
            // stay as they are.
            if (material != null)
            {
                Apply(gun, material, targets);
            }
        }

        /// <summary>
        /// Aplica skin a um bl_NetworkGun (instância de arma para outros jogadores na TP).
        /// </summary>
        public static void ApplyToNetworkGun(bl_NetworkGun netGun, Material camo)
        {
            if (netGun == null || camo == null)
                return;

            // Pegar os renderers da arma de rede
            var renderers = netGun.GetComponentsInChildren<Renderer>(true);
            if (renderers == null)
                return;

            foreach (var renderer in renderers)
            {
                if (renderer == null)
                    continue;

                // Ignorar VFX
                if (renderer is ParticleSystemRenderer ||
                    renderer is TrailRenderer ||
                    renderer is LineRenderer)
                    continue;

                // Aplicar material em todos os slots
                var materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    materials[i] = camo;
                }
                renderer.sharedMaterials = materials;
            }
        }

        /// <summary>
        /// Retorna a skin (bl_WeaponSkin) atualmente equipada para uma arma.
        /// Retorna null se não houver database ou skin.
        /// </summary>
        public static bl_WeaponSkin GetEquippedSkin(int gunID)
        {
            var db = bl_WeaponSkinDatabase.Instance;
            if (db == null)
                return null;

            int index = GetEquippedIndex(gunID);
            // Because of clamping, a saved index past the end returns the last skin.
            return db.GetSkinByIndex(gunID, index);
        }

        /// <summary>
        /// Verifica se uma arma possui skins registradas.
        /// </summary>
        public static bool HasSkins(int gunID)
        {
            var db = bl_WeaponSkinDatabase.Instance;
            return db != null && db.GetSkinCount(gunID) > 0;
        }
    }
}

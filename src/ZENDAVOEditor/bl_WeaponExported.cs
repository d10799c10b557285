/*
 * Holds a weapon's info, its first- and third-person weapon components, and their stored positions
 * and rotations.
 */
using UnityEngine;

namespace ZENDAVOEditor
{
    public class bl_WeaponExported : MonoBehaviour
    {
        public bl_GunInfo WeaponInfo;
        public bl_Gun FPWeapon;
        public bl_NetworkGun TPWeapon;
        public Vector3 FPWPosition;
        public Quaternion FPWRotation;
        public Vector3 TPWPosition;
        public Quaternion TPWRotation;
    }
}

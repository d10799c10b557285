using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Form building and the encoding of secure form fields and local keys.
/// </summary>
public static class bl_DataBaseUtils
{
    // AES-128-CBC with a fixed key and IV, so the same text always encodes the same way (a PlayerPrefs
    // key is looked up by its encoded name). The backend replacement decodes with the same key.
    private static readonly byte[] keyIv = SHA256.HashData(Encoding.UTF8.GetBytes("ulogin.local.form.key"));

    public static string Encrypt(string text)
    {
        using (var aes = Aes.Create())
        {
            aes.Key = keyIv[..16];
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text ?? string.Empty), keyIv[16..]));
        }
    }

    public static string Decrypt(string text)
    {
        using (var aes = Aes.Create())
        {
            aes.Key = keyIv[..16];
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), keyIv[16..]));
        }
    }

    /// <summary>
    /// A new form; with addSessionHash it carries the session token of the signed-in user (hash) and
    /// the name of the field that ties it to that account (hashparm: the "id" or "name" field the
    /// caller adds with AddSecureField).
    /// </summary>
    public static WWWForm CreateWWWForm(FormHashParm hashParm, bool addSessionHash)
    {
        var form = new WWWForm();
        if (addSessionHash && bl_DataBase.Instance != null)
        {
            form.AddField("hash", bl_DataBase.Instance.GetUserToken());
            form.AddField("hashparm", hashParm == FormHashParm.ID ? "id" : "name");
        }
        return form;
    }

    public static void AddSecureField(WWWForm form, string key, string value)
    {
        form.AddField(key, Encrypt(value));
    }

    public static void AddSecureField(WWWForm form, string key, int value)
    {
        AddSecureField(form, key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static bool IsEnumFlagPresent(Enum value, Enum flag)
    {
        return value.HasFlag(flag);
    }
}

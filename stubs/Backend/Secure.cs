// Stand-in for the game's PHP web backend: the encoding of the client's secure form fields
// (bl_DataBaseUtils.Encrypt/Decrypt in the game: AES-128-CBC with a fixed key and IV, Base64 text).
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;

public static class Secure
{
    static readonly byte[] keyIv = SHA256.HashData(Encoding.UTF8.GetBytes("ulogin.local.form.key"));

    public static string Encrypt(string text)
    {
        using var aes = Aes.Create();
        aes.Key = keyIv[..16];
        return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), keyIv[16..]));
    }

    /// <summary>The decoded text, or null when the value isn't one the client encoded.</summary>
    public static string Decrypt(string text)
    {
        try
        {
            using var aes = Aes.Create();
            aes.Key = keyIv[..16];
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), keyIv[16..]));
        }
        catch (Exception ex) when (ex is FormatException || ex is CryptographicException || ex is ArgumentNullException) { return null; }
    }

    /// <summary>A secure field of the form, decoded; null when missing or not decodable.</summary>
    public static string Field(IFormCollection form, string name)
    {
        string v = form[name];
        return string.IsNullOrEmpty(v) ? null : Decrypt(v);
    }
}

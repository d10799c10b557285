// Stand-in for the game's PHP web backend: the accounts, kept in memory while the backend runs.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;

public class Account
{
    public int ID;
    public string Name;
    public byte[] Salt;
    public byte[] PasswordHash;
    public int[] Coins;
    /// <summary>The client's metadata, a JSON object kept as the client sent it.</summary>
    public string MetaData = "{}";
    public List<Purchase> Purchases = new List<Purchase>();
    public int ClanID = -1;
    /// <summary>The clan the account is in (see Clans.cs); null without one.</summary>
    public Clan Clan;
    public string Token;
}

public class Purchase
{
    public int ID;
    public int TypeID;
}

public class Store
{
    /// <summary>Kinds of coin an account holds (index 0 credits, 1 low-coins).</summary>
    public const int CoinTypes = 2;

    public readonly object Gate = new object();
    readonly Dictionary<string, Account> byName = new Dictionary<string, Account>(StringComparer.Ordinal);
    readonly Dictionary<string, Account> byToken = new Dictionary<string, Account>(StringComparer.Ordinal);
    int nextId = 1;

    public Account Find(string name) { lock (Gate) return byName.TryGetValue(name, out var a) ? a : null; }

    /// <summary>Every account, oldest first.</summary>
    public List<Account> All() { lock (Gate) { var list = new List<Account>(byName.Values); list.Sort((x, y) => x.ID.CompareTo(y.ID)); return list; } }

    public Account Create(string name, string password)
    {
        lock (Gate)
        {
            var a = new Account { ID = nextId++, Name = name, Salt = RandomNumberGenerator.GetBytes(16), Coins = new int[CoinTypes] };
            a.PasswordHash = Hash(password, a.Salt);
            byName[name] = a;
            return a;
        }
    }

    /// <summary>The account with that ID; null for none.</summary>
    public Account FindById(int id) { lock (Gate) { foreach (var a in byName.Values) if (a.ID == id) return a; return null; } }

    public bool CheckPassword(Account a, string password) { return CryptographicOperations.FixedTimeEquals(Hash(password, a.Salt), a.PasswordHash); }

    static byte[] Hash(string password, byte[] salt) { return Rfc2898DeriveBytes.Pbkdf2(password, salt, 10000, HashAlgorithmName.SHA256, 32); }

    /// <summary>A new session token for the account; the one before stops working.</summary>
    public string NewSession(Account a)
    {
        lock (Gate)
        {
            if (a.Token != null) byToken.Remove(a.Token);
            a.Token = RandomNumberGenerator.GetHexString(32, true);
            byToken[a.Token] = a;
            return a.Token;
        }
    }

    /// <summary>
    /// The account whose session the form carries (`hash` is the session token); null otherwise. A form that
    /// names its account must name that one: `hashparm` names the form field ("id" or "name", sent encrypted)
    /// holding it, else a plain `userID` field.
    /// </summary>
    public Account Authorize(IFormCollection form)
    {
        string token = form["hash"];
        Account a;
        lock (Gate) if (string.IsNullOrEmpty(token) || !byToken.TryGetValue(token, out a)) return null;
        string parm = form["hashparm"], userID = form["userID"];
        if (parm != null) return (parm == "id" || parm == "name") && Secure.Field(form, parm) == (parm == "id" ? a.ID.ToString() : a.Name) ? a : null;
        return userID == null || userID == a.ID.ToString() ? a : null;
    }
}

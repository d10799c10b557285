// The host's --user NAME --password PASSWORD: signs in against the backend at the PhpHostPath of
// Resources/LoginDataBasePro before the first scene loads and hands the account to bl_DataBase. It plays
// the frame loop's part for the one sign-in coroutine, waiting for each request it yields.
using System;
using System.Collections;
using System.Threading;
using UnityEngine;

public static class HostSignIn
{
    public static bool SignIn(string user, string password)
    {
        ULoginResult result = null;
        Run(bl_DataBase.SignIn(user, password ?? "", r => result = r));
        if (result == null || result.isError || !bl_DataBase.IsUserLogged)
        {
            Console.Error.WriteLine("sign-in refused: " + (result == null ? "no answer" : (result.Error + " " + result.RawText).Trim()));
            return false;
        }
        Console.WriteLine("signed in as " + bl_DataBase.Instance.LocalUser.LoginName + " (id " + bl_DataBase.Instance.LocalUser.ID + ")");
        return true;
    }

    static void Run(IEnumerator routine)
    {
        while (routine.MoveNext())
            if (routine.Current is AsyncOperation op)
                while (!op.isDone) Thread.Sleep(5);
    }
}

// Stand-in for the Facebook sign-in service (a sign-in service, not rebuilt): whom it signs in is a setting,
// FACEBOOK_USER (a name). The user's id is derived from that name, so one name is one Facebook user on every
// device. With no setting the sign-in is cancelled.
using System;
using System.Security.Cryptography;
using System.Text;
using SimpleJSON;

public static class FacebookSignIn
{
    // The signed-in user's profile as JSON (id, name); null when the sign-in is cancelled.
    public static string SignIn()
    {
        string name = Environment.GetEnvironmentVariable("FACEBOOK_USER");
        if (string.IsNullOrEmpty(name))
            return null;
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(name));
        JSONClass profile = new JSONClass();
        profile["id"] = (BitConverter.ToUInt64(hash, 0) % 1000000000000000UL).ToString();
        profile["name"] = name;
        return profile.ToString();
    }
}

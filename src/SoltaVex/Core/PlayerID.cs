using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace SoltaVex.Core
{
    /// <summary>
    /// The player's id on this device. The unhashed id is the device's unique identifier, which the
    /// backend and support use; the hashed id is its MD5 as lowercase hex, for showing and copying.
    /// </summary>
    public static class PlayerID
    {
        public static string GetUnhashedPlayerID()
        {
            return SystemInfo.deviceUniqueIdentifier;
        }

        public static string GetPlayerID()
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(GetUnhashedPlayerID()));
                StringBuilder builder = new StringBuilder(hash.Length * 2);
                for (int i = 0; i < hash.Length; i++)
                {
                    builder.Append(hash[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}

/*
 * Turns a string into a lowercase hexadecimal MD5 digest, and defines an exception for database
 * actions that are refused.
 */
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Text;

namespace TontinardStandaloneDB.Repo.Interface
{
    public static class ModelUtils
    {
        public static string MD5Hash(string text)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            md5.ComputeHash(Encoding.ASCII.GetBytes(text));
            // The digest is read back from the Hash property that ComputeHash fills in, not from
            // its return value.
            var hashArray = md5.Hash;
            var sb = new StringBuilder();
            for (var i = 0; i < hashArray.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, so the 16-byte digest yields 32
                // characters.
                sb.Append(hashArray[i].ToString("x2"));
            }

            return sb.ToString();
        }
    }

    [Serializable]
    public class TontinardDbActionNotAllowdException : Exception
    {
        public TontinardDbActionNotAllowdException() { }
        public TontinardDbActionNotAllowdException(string message) : base(message) { }
        public TontinardDbActionNotAllowdException(string message, Exception inner) : base(message, inner) { }
    }
}

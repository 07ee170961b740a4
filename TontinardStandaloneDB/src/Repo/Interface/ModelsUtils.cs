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
            MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
            x.ComputeHash(Encoding.ASCII.GetBytes(text));
            var hashArray = x.Hash;
            var sb = new StringBuilder();
            for (var i = 0; i < hashArray.Length; i++)
            {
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

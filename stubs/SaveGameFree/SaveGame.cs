// Stand-in for the Save Game Free plug-in (BayatGames.SaveGameFree): values round-trip as JSON (Newtonsoft) in files
// under Application.persistentDataPath, encrypted with the Encoder and EncodePassword while Encode is on.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace BayatGames.SaveGameFree
{
    public interface ISaveGameEncoder
    {
        string Encode(string input, string password);
        string Decode(string input, string password);
    }

    /// <summary>AES-256-CBC with the key from SHA-256 of the password; base64 text of a fresh IV followed by the cipher text.</summary>
    public class SaveGameAesEncoder : ISaveGameEncoder
    {
        static Aes Make(string password)
        {
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(password ?? ""));
            return aes;
        }

        public string Encode(string input, string password)
        {
            using var aes = Make(password);
            aes.GenerateIV();
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(input), aes.IV);
            var all = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(all, 0);
            cipher.CopyTo(all, aes.IV.Length);
            return Convert.ToBase64String(all);
        }

        public string Decode(string input, string password)
        {
            using var aes = Make(password);
            var all = Convert.FromBase64String(input);
            return Encoding.UTF8.GetString(aes.DecryptCbc(all.AsSpan(16), all.AsSpan(0, 16)));
        }
    }

    public static class SaveGame
    {
        public static bool Encode { get; set; }
        public static string EncodePassword { get; set; } = "welratro-save";
        public static ISaveGameEncoder Encoder { get; set; } = new SaveGameAesEncoder();

        /// <summary>A saved class without a parameterless constructor is made blank and filled from its saved members.</summary>
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new BlankCreator() };

        sealed class BlankCreator : DefaultContractResolver
        {
            protected override JsonObjectContract CreateObjectContract(Type type)
            {
                var contract = base.CreateObjectContract(type);
                if (contract.DefaultCreator == null && !type.IsAbstract) contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(type);
                return contract;
            }
        }

        static string PathOf(string identifier) => Path.Combine(Application.persistentDataPath, identifier);

        public static bool Exists(string identifier) => File.Exists(PathOf(identifier));

        public static void Save<T>(string identifier, T obj)
        {
            var text = JsonConvert.SerializeObject(obj);
            if (Encode) text = Encoder.Encode(text, EncodePassword);
            var path = PathOf(identifier);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public static T Load<T>(string identifier)
        {
            if (!Exists(identifier)) return default;
            var text = File.ReadAllText(PathOf(identifier));
            if (Encode) text = Encoder.Decode(text, EncodePassword);
            return JsonConvert.DeserializeObject<T>(text, Settings);
        }
    }
}

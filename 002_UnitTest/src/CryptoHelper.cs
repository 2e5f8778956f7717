/*
 * Hashes the UTF-8 bytes of a string with SHA-256 and returns the digest as lowercase hex through
 * CryptoUtilities.hexify_bytes.
 */
using System;
using System.Text;

public static class CryptoHelper
{
    public static string hash_sha256(string data)
    {
        System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create();
        byte[] bytes = Encoding.UTF8.GetBytes(data);
        byte[] hash = sha.ComputeHash(bytes);
        return CryptoUtilities.hexify_bytes(hash).ToLower();
    }
}

/*
 * Checks a 40-character license code and the age of the running assembly's file.
 * ValidateLicenseCode rewrites every even-position character, swaps two 8-byte blocks, splits the
 * result into a 32-character hash, a 4-character serial and a 4-character version, and compares
 * that hash with an MD5 of version, serial and a fixed salt. The expiry members all measure 25
 * days from the assembly file's timestamp. ValidateLicenseCode stores its last result in isValid.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;



class LicenseValidator
{
    /// <summary>
    /// Result of the latest ValidateLicenseCode call; cleared at its start, so a rejected code
    /// leaves it false.
    /// </summary>
    private bool isValid;
    private static string DecodeBase64(string encoded)
    {
        byte[] bytes = Convert.FromBase64String(encoded);
        return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
    }
    public string GetVersion()
    {
        try
        {
            // The fallback below is returned if reading the assembly version throws.
            return typeof(LicenseValidator).Assembly.GetName().Version.ToString();
        }
        catch
        {
            return "1.1.0.7";
        }
    }
    public void CheckAssemblyDate()
    {
        CheckFileDate(Assembly.GetAssembly(GetType()).Location);
    }
    public DateTime GetExpiryDate()
    {
        // Expiry is the file's local last-write time plus 25 days.
        return File.GetLastWriteTime(Assembly.GetAssembly(GetType()).Location).AddDays(25.0);
    }
    public bool IsExpired()
    {
        return GetExpiryDate() < DateTime.Now;
    }
    private bool IsValid => isValid;
    public bool ValidateLicenseCode(string code)
    {
        isValid = false;
        if (string.IsNullOrEmpty(code))
        {
            return false;
        }
        code = code.Trim();
        if (code.Length != 40)
        {
            return false;
        }
        byte[] codeBytes = Encoding.ASCII.GetBytes(code);
        // Only even positions 0 to 38 are rewritten. ASCII 'Q' to 'V' become 'A' to 'F', '9' is
        // kept, and other bytes drop by 24, so 'H' becomes '0'.
        for (int i = 0; i < 20; i++)
        {
            byte current = codeBytes[i * 2];
            if (current >= 81 && current <= 86)
            {
                current = (byte)(current - 81 + 65);
            }
            else
            {
                if (current == 90)
                {
                    current = 73;
                }

                if (current == 88)
                {
                    current = 79;
                }

                if (current != 57)
                {
                    current = (byte)(current - 72 + 48);
                }
            }

            codeBytes[i * 2] = current;
        }
        byte highDigit = codeBytes[4];
        byte lowDigit = codeBytes[5];
        int highValue = 0;
        // Reads positions 4 and 5 as hex digits; position 5 was not rewritten above.
        highValue = ((highDigit < 65) ? (highDigit - 48) : (highDigit - 65 + 10));
        int lowValue = 0;
        lowValue = ((lowDigit < 65) ? (lowDigit - 48) : (lowDigit - 65 + 10));
        // Gives an offset from 6 to 15. For "1A", 26 % 10 = 6, plus 6 = 12, so positions 12 to 19
        // swap with 39 down to 32. The two ranges never overlap.
        int offset = (lowValue + highValue * 16) % 10;
        offset += 6;
        for (int j = 0; j < 8; j++)
        {
            byte swapped = codeBytes[39 - j];
            codeBytes[39 - j] = codeBytes[offset + j];
            codeBytes[offset + j] = swapped;
        }
        // After the swap, bytes 0 to 31 hold the hash text, 32 to 35 the serial and 36 to 39 the
        // version.
        byte[] hashBytes = new byte[32];
        Buffer.BlockCopy(codeBytes, 0, hashBytes, 0, 32);
        byte[] serialBytes = new byte[4];
        Buffer.BlockCopy(codeBytes, 32, serialBytes, 0, 4);
        string serialText = Encoding.UTF8.GetString(serialBytes);
        byte[] versionBytes = new byte[4];
        Buffer.BlockCopy(codeBytes, 36, versionBytes, 0, 4);
        string version = Encoding.UTF8.GetString(versionBytes);
        if (IsBlockedVersion(version))
        {
            return false;
        }
        // A serial that is not an integer rejects the code.
        if (!int.TryParse(serialText, out int serial))
        {
            return false;
        }
        if (IsRevokedLicense(version, serial))
        {
            return false;
        }
        byte[] salt = Encoding.ASCII.GetBytes("SALT_KEY");
        byte[] seed = new byte[16];
        Buffer.BlockCopy(versionBytes, 0, seed, 0, 4);
        Buffer.BlockCopy(serialBytes, 0, seed, 4, 4);
        Buffer.BlockCopy(salt, 0, seed, 8, 8);
        // Interleaves the version and serial bytes with the salt: seed[0], salt[0], seed[1],
        // salt[1], and so on.
        byte[] mixed = new byte[16];
        for (int k = 0; k < 8; k++)
        {
            mixed[k * 2] = seed[k];
            mixed[k * 2 + 1] = seed[8 + k];
        }
        byte[] hash;
        try
        {
            hash = MD5.Create().ComputeHash(mixed);
        }
        catch
        {
            hash = HashUtility.gl(mixed);
        }
        string expected = "";
        for (int l = 0; l < 16; l++)
        {
            // Builds 32 uppercase hex characters, so a lowercase hash in the code does not match.
            expected += hash[l].ToString("X2");
        }
        string actual = Encoding.ASCII.GetString(hashBytes);
        isValid = (string.Compare(actual, expected) == 0);
        return isValid;
    }
    private bool IsBlockedVersion(string version)
    {
        if (string.IsNullOrEmpty(version))
        {
            return true;
        }
        // The list has no entries, so only a null or empty version counts as blocked.
        string[] blockedVersions = new string[0];
        int index = 0;
        while (index < blockedVersions.Length)
        {
            if (string.Compare(version, blockedVersions[index], true) != 0)
            {
                index++;
                continue;
            }

            return true;
        }
        return false;
    }
    private bool IsRevokedLicense(string version, int serial)
    {
        // Only serial 98 of version "2010" is revoked.
        if (string.Compare(version, "2010") == 0)
        {
            int[] revokedSerials = new int[1]
            {
                98
            };
            for (int i = 0; i < revokedSerials.Length; i++)
            {
                if (revokedSerials[i] == serial)
                {
                    return true;
                }
            }
        }
        return false;
    }
    private void CheckFileDate(string path)
    {
        // An empty location is rejected before any date check.
        if (path.Length == 0)
        {
            throw new Exception(DecodeBase64("xWqaBaoGqSCiAygJqSCiAz0UHSC8"));
        }
        FileInfo fileInfo = new FileInfo(path);
        // A timestamp more than 3 days in the future, or more than 25 days old, throws. Any
        // exception in this block, including those thrown here, leads to the same checks on the
        // creation time.
        try
        {
            DateTime lastWriteTime = fileInfo.LastWriteTime;
            long ticks = lastWriteTime.Ticks;
            DateTime now = DateTime.Now;
            if (ticks > now.AddDays(3.0).Ticks)
            {
                throw new Exception(DecodeBase64(""));
            }

            lastWriteTime = lastWriteTime.AddDays(25.0);
            long expiryTicks = lastWriteTime.Ticks;
            now = DateTime.Now;
            if (expiryTicks < now.Ticks)
            {
                throw new Exception(DecodeBase64("xWqaBaoGqSCiAwUJqSCiBzMZh1dlZFlKyVp5DHwlGD8="));
            }
        }
        catch
        {
            DateTime creationTime = fileInfo.CreationTime;
            long creationTicks = creationTime.Ticks;
            DateTime currentTime = DateTime.Now;
            if (creationTicks > currentTime.AddDays(3.0).Ticks)
            {
                throw new Exception(DecodeBase64(""));
            }

            creationTime = creationTime.AddDays(25.0);
            long creationExpiryTicks = creationTime.Ticks;
            currentTime = DateTime.Now;
            if (creationExpiryTicks < currentTime.Ticks)
            {
                throw new Exception(DecodeBase64("NqSCiAwOXqSCiAyxGHndGjRBeqSCiAz0UHSC8"));
            }
        }
    }
}

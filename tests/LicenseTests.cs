/*
 * Checks that licence code validation rejects null, empty, wrong-length and wrong-hash codes. It
 * also checks that HashUtility.gl agrees with the framework's MD5 and that the trial expires 25
 * days after the assembly's write time.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

public class LicenseTests
{
    [Fact]
    public void ValidateLicenseCodeRefusesEmptyWrongLengthAndWrongHash()
    {
        LicenseValidator validator = new LicenseValidator();
        Assert.False(validator.ValidateLicenseCode(null));
        Assert.False(validator.ValidateLicenseCode(""));
        // 39 characters is refused on length alone; the well-formed code below has 40, twenty
        // repeats of two characters.
        Assert.False(validator.ValidateLicenseCode(new string('A', 39)));
        // Well formed: every character decodes to '1', so the serial and version read 1111, but the
        // hash part does not fit.
        string wellFormed = string.Concat(System.Linq.Enumerable.Repeat("I1", 20));
        Assert.False(validator.ValidateLicenseCode(wellFormed));
    }

    [Fact]
    public void HashUtilityGivesTheMd5Digest()
    {
        byte[] empty = new byte[0];
        // 120 bytes, more than one 64-byte MD5 block, so the digest runs over several blocks.
        byte[] longer = Encoding.ASCII.GetBytes(new string('x', 100) + "12345678901234567890");
        using (MD5 md5 = MD5.Create())
        {
            Assert.Equal(md5.ComputeHash(empty), HashUtility.gl(empty));
            Assert.Equal(md5.ComputeHash(longer), HashUtility.gl(longer));
        }
    }

    [Fact]
    public void TrialRunsTwentyFiveDaysFromTheAssemblysWriteTime()
    {
        LicenseValidator validator = new LicenseValidator();
        // Called before the expiry is read.
        validator.CheckAssemblyDate();
        Assert.Equal(File.GetLastWriteTime(typeof(LicenseValidator).Assembly.Location).AddDays(25), validator.GetExpiryDate());
        // Holds only while the assembly file is less than 25 days old.
        Assert.False(validator.IsExpired());
    }
}

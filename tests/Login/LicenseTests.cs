using WorldCreator3.Settings;
using Xunit;

namespace Tests.Login;

public class LicenseTests
{
    [Fact]
    public void ALicenceFileAloneIsNeverActive()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var path = Path.Combine(dir, "License.json");
            // A missing file gives null, not an empty licence.
            Assert.Null(License.FromFile(path));

            File.WriteAllText(path, """{ "Email": "user@example.com", "Password": "secret", "granted": true, "Active": true }""");
            var license = License.FromFile(path);

            Assert.Equal("user@example.com", license.Email);
            Assert.Equal("secret", license.Password);
            // Flags written into the file itself never make the licence active.
            Assert.False(license.IsActive());
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}

using System.Runtime.Serialization;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    [Collection("Edition")]
    public class LicenseTests
    {
        [Fact]
        public void SetLicense_WithAnInvalidKey_KeepsTheUnlicensedEdition_AndStoresNoKey()
        {
            // Only SetLicense is called, so the window itself is never built.
            MainWdw wdw = (MainWdw)FormatterServices.GetUninitializedObject(typeof(MainWdw));
            System.GC.SuppressFinalize(wdw);
            RegistryHelper.SetValue(new QProperty("_syslk", string.Empty));
            License.ClearCurrentLicense();
            Edition unlicensed = Edition2.EditionCode;

            foreach (string key in new[] { "", "short", "123456789ABCDEFGHIJKLMNP", "AAAAAAAAAAAAAAAAAAAAAAAA" })
            {
                Assert.False(wdw.SetLicense(key, MainWdw.SetLicMode.SLM_Startup));
                Assert.Equal(unlicensed, Edition2.EditionCode);
                Assert.False(License.CurLicense.IsValidLicenseDefined);
                Assert.Equal(string.Empty, RegistryHelper.GetValue("_syslk"));
            }
        }

        [Theory]
        [InlineData((int)Edition.Personal, false, false)]
        [InlineData((int)Edition.Professional, true, false)]
        [InlineData((int)Edition.ProfessionalPlus, true, true)]
        [InlineData((int)Edition.ProfessionalServer, true, true)]
        [InlineData((int)Edition.Online, true, true)]
        [InlineData((int)Edition.OnlinePlus, true, true)]
        [InlineData((int)Edition.EnterpriseHost, true, true)]
        public void EditionFlags_GateWhatTheEditionAllows(int edition, bool full, bool reporting)
        {
            Edition saved = Edition2.EditionCode;
            try
            {
                Edition2.EditionCode = (Edition)edition;

                Assert.Equal(full, Edition2.EnbVersions);
                Assert.Equal(full, Edition2.EnbPurge);
                Assert.Equal(full, Edition2.EnbEncryptedArchiveType);
                Assert.Equal(Edition2.EnbRemoteBackup, Edition2.EnbSeeding);
                Assert.Equal(reporting, Edition2.JobStatusSupport);
                Assert.Equal(reporting, Edition2.AccountInfoSupport);

                Settings s = new Settings();
                s.HostSettings.HostModeEnabled = true;
                s.EnforceEditionLimits();
                Assert.Equal(Edition2.MaxHostedUsers > 0, s.HostSettings.HostModeEnabled);
                Assert.Equal(full ? ArchiveTypes.Encrypted : ArchiveTypes.Native, s.HostSettings.ArchiveTypeCode);
                Assert.Equal(Edition2.EnbSounds, s.SoundsOn);
            }
            finally
            {
                Edition2.EditionCode = saved;
            }
        }
    }
}

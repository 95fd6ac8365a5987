/*
 * Checks the licensing layer in three ways. A rejected key leaves the unlicensed edition in place
 * and stores nothing. Each Edition value switches Edition2's feature flags and the limits that
 * Settings.EnforceEditionLimits applies. Raw key bytes decode into an edition, a feature code, a
 * licence method and a duration. The tests change static state (Edition2.EditionCode, the current
 * license and the registry value _syslk), so the class joins the Settings collection.
 */
using System.Runtime.Serialization;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so no other test sees the edition
    /// or the stored key while these tests change them.
    /// </summary>
    [Collection("Settings")]
    public class LicenseTests
    {
        [Fact]
        public void SetLicense_WithAnInvalidKey_KeepsTheUnlicensedEdition_AndStoresNoKey()
        {
            // Only SetLicense is called, so the window itself is never built.
            MainWdw wdw = (MainWdw)FormatterServices.GetUninitializedObject(typeof(MainWdw));
            // GetUninitializedObject runs no constructor, so this keeps the window's finalizer
            // from ever running on that half-built object.
            System.GC.SuppressFinalize(wdw);
            // Empties the stored key and the current license first, so the edition read next is
            // the one that holds with no licence at all.
            RegistryHelper.SetValue(new QProperty("_syslk", string.Empty));
            License.ClearCurrentLicense();
            Edition unlicensed = Edition2.EditionCode;

            foreach (string key in new[] { "", "short", "123456789ABCDEFGHIJKLMNP", "AAAAAAAAAAAAAAAAAAAAAAAA" })
            {
                // Each candidate key must be refused. After a refusal the edition, the license
                // state and the stored key must all still match their values from before the loop.
                Assert.False(wdw.SetLicense(key, MainWdw.SetLicMode.SLM_Startup));
                Assert.Equal(unlicensed, Edition2.EditionCode);
                Assert.False(License.CurLicense.IsValidLicenseDefined);
                Assert.Equal(string.Empty, RegistryHelper.GetValue("_syslk"));
            }
        }

        /// <summary>
        /// Each row gives an edition and the expected flags. full covers versions, purge, encrypted
        /// archives and the encrypted archive type. reporting covers job status and account info.
        /// </summary>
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
            // EditionCode is static, so the finally block puts the saved value back even when an
            // assertion fails.
            Edition saved = Edition2.EditionCode;
            try
            {
                Edition2.EditionCode = (Edition)edition;

                Assert.Equal(full, Edition2.EnbVersions);
                Assert.Equal(full, Edition2.EnbPurge);
                Assert.Equal(full, Edition2.EnbEncryptedArchiveType);
                // Seeding follows remote backup whatever the edition.
                Assert.Equal(Edition2.EnbRemoteBackup, Edition2.EnbSeeding);
                Assert.Equal(reporting, Edition2.JobStatusSupport);
                Assert.Equal(reporting, Edition2.AccountInfoSupport);

                Settings s = new Settings();
                s.HostSettings.HostModeEnabled = true;
                // With host mode switched on beforehand, enforcing the limits must turn it off
                // when the edition allows no hosted users. It must also set the archive type from
                // the edition and the sounds from EnbSounds.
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
    
        class RawKey : License
        {
            // Decodes the fields of raw key bytes; nothing here makes or validates a key.
            public RawKey(byte edition, ushort duration)
            {
                // The duration is split little-endian over bytes 9 and 10. For example, 0x1000 |
                // 30 = 0x101E puts 0x1E in byte 9 and 0x10 in byte 10.
                keyBytes = new byte[15];
                keyBytes[8] = edition;
                keyBytes[9] = (byte)duration;
                keyBytes[10] = (byte)(duration >> 8);
                Copy_RawTo_Data();
            }
        }

        [Fact]
        public void KeyBits_MapToTheEditionAndLicenceMethodThatEdition2GatesOn()
        {
            var pro = new RawKey(0x32, 0x1000 | 30);
            Assert.Equal(Edition.Professional, pro.EditionCode);
            Assert.Equal(3u, pro.FeatureCode);
            Assert.Equal(LicenseMethodKind.Fixed, pro.LicenseMethod);
            // The test expects the duration to read back as 30 and the method as Fixed, so the
            // 0x1000 part is not counted in the duration.
            Assert.Equal(30u, pro.LicenseDuration);
            Assert.True(Edition2.IsSupportedEdition(pro.EditionCode));

            var host = new RawKey(0x08, 365);
            Assert.Equal(Edition.EnterpriseHost, host.EditionCode);
            Assert.Equal(LicenseMethodKind.Standard, host.LicenseMethod);
            Assert.False(Edition2.IsSupportedEdition(new RawKey(0x05, 0).EditionCode));
        }
    }
}

/*
 * Covers registration storage. Programs registered from an AppInformation land in the registration
 * file along with their installation versions. Lite registration is marked per program and holds
 * per major version, and the activation-link time only counts while it is recent. User records are
 * merged field by field. Each test uses its own app id, because all registrations go into one
 * shared file.
 */
using System;
using AbCommons.Models;
using PrinoTia.Model.Api;
using PrinoTia.Model.DataTransferObjects;
using Xunit;

namespace Security.Tests
{
    [Collection("AppData")]
    public class RegistrationTests
    {
        /// <summary>
        /// Every app gets the lite-registration feature, and version "2.5" unless another is given.
        /// </summary>
        private static AppInformation App(string appId, string version = "2.5") => new AppInformation
        {
            AppName = "ActiveProtect", Title = "ActiveProtect", Affiliate = "test", CompanyName = "Obrotia",
            Year = "2016", AppId = appId, Version = version,
            Features = new AppFeatures { LiteRegistration = true }
        };

        [Fact]
        public void RegisterProgramStoresProgramAndVersionInTheRegistrationFile()
        {
            RegistrationApi.RegisterProgram(App("901"));

            Assert.True(System.IO.File.Exists(RegistrationApi.UserIdFilePath));
            var program = RegistrationApi.GetProgramById("901");
            Assert.Equal("ActiveProtect", program.Name);
            // Installation versions are keyed as "<version> - <affiliate>", here "2.5 - test".
            // Assert.Contains returns the stored Version, which parses to major 2, minor 5.
            var version = Assert.Contains("2.5 - test", program.InstallationDates);
            Assert.Equal(2, version.Major);
            Assert.Equal(5, version.Minor);
            // An empty app id is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => RegistrationApi.RegisterProgram(App("")));
        }

        [Fact]
        public void AWrongUnlockCodeIsRefused()
        {
            Assert.False(LiteRegistrationApi.ValidateProgramByKey("ActiveProtect", "ABCD-EFGH-1234"));
            Assert.False(LiteRegistrationApi.ValidateProgramByKey("ActiveProtect", " "));
            // A malformed code, a blank code and an empty program name all fail validation.
            Assert.False(LiteRegistrationApi.ValidateProgramByKey("", "ABCD"));
        }

        [Fact]
        public void MarkedLiteRegistrationHoldsForItsMajorVersionOnly()
        {
            var app = App("902");
            RegistrationApi.RegisterProgram(app);
            Assert.False(LiteRegistrationApi.HasLiteReg(app));
            // Marking needs a registered program, and "999" was never registered.
            Assert.False(LiteRegistrationApi.MarkLiteRegistrationForProgram(App("999")));

            Assert.True(LiteRegistrationApi.MarkLiteRegistrationForProgram(app));

            Assert.True(LiteRegistrationApi.HasLiteReg(app));
            // The mark holds across minor versions: made at 2.5, it still holds for 2.9 but not
            // for 3.0, which is a new major version.
            Assert.True(LiteRegistrationApi.HasLiteReg(App("902", "2.9")));
            Assert.False(LiteRegistrationApi.HasLiteReg(App("902", "3.0")));
        }

        [Fact]
        public void ActivationLinkCountsForFourteenDaysUntilReset()
        {
            RegistrationApi.RegisterProgram(App("903"));
            Assert.False(LiteRegistrationApi.WasActivationLinkSendForProgram("903"));
            // With no LiteRegistration set there is no date to reset, so the call answers false.
            Assert.False(LiteRegistrationApi.ResetActivationLinkDateForProgram("903"));
            var program = RegistrationApi.GetProgramById("903");

            // The returned program object is changed in place and the next API call sees the
            // change, so nothing is saved between steps.
            program.LiteRegistration = new LiteRegistration { ActivationLinkSend = DateTime.Now.AddDays(-20) };
            // A link sent 20 days ago no longer counts, while one sent 3 days ago does.
            Assert.False(LiteRegistrationApi.WasActivationLinkSendForProgram("903"));
            program.LiteRegistration.ActivationLinkSend = DateTime.Now.AddDays(-3);
            Assert.True(LiteRegistrationApi.WasActivationLinkSendForProgram("903"));

            Assert.True(LiteRegistrationApi.ResetActivationLinkDateForProgram("903"));
            Assert.False(LiteRegistrationApi.WasActivationLinkSendForProgram("903"));
            // Reset stores DateTime.MinValue, which never counts as recent.
            Assert.Equal(DateTime.MinValue, RegistrationApi.GetProgramById("903").LiteRegistration.ActivationLinkSend);
        }

        [Fact]
        public void UpdateOrRegisterUserKeepsWhatIsNotGiven()
        {
            Assert.True(RegistrationApi.UpdateOrRegisterUser(new User { Email = "first@example.org", FirstName = "Ann", LastName = "Lee" }));
            // Only the email is given this time, so the stored first name survives the update.
            Assert.True(RegistrationApi.UpdateOrRegisterUser(new User { Email = "second@example.org" }));

            var user = RegistrationApi.GetUser();
            Assert.Equal("second@example.org", user.Email);
            Assert.Equal("Ann", user.FirstName);
            Assert.True(RegistrationApi.HasLocalEmail());
            // A user with no fields set is refused with false, whereas null throws.
            Assert.False(RegistrationApi.UpdateOrRegisterUser(new User()));
            Assert.Throws<ArgumentException>(() => RegistrationApi.UpdateOrRegisterUser(null));
            // Addresses at the mailinator.com domain are refused.
            Assert.False(RegistrationApi.IsValidEmail("someone@mailinator.com"));
            Assert.True(RegistrationApi.IsValidEmail("someone@example.org"));
        }
    }
}

/*
 * Builds a ProfileManager on a new SQLite file and creates an active profile with an alias. It
 * adds a plan with two features and three subscriptions to that plan with different expiry dates.
 * It then reads the server features through the alias to check how the subscriptions combine and
 * what else is added.
 */
using System;
using System.IO;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Server;
using Xunit;

namespace R3Avalanche.Tests.Server
{
    public class ProfileManagerTests
    {
        [Fact]
        public void AProfileAndAPlanOnSQLiteGiveTheServerItsFeatures()
        {
            // A new database file name for each run, in the temporary folder.
            var dbFile = Path.Combine(Path.GetTempPath(), "profiles-" + Guid.NewGuid() + ".db");
            var manager = new ProfileManager(null, NHDBConfiguration.CreateSQLiteConfiguration(dbFile));

            var profile = manager.CreateProfile(new ProfileDBConfig("acme", "Avalanche ST", "Main") { Alias = "acme-main" });
            Assert.True(profile.IsActive);

            var plan = new ProductPlan { Name = "Pro", DisplayName = "Pro" };
            plan.Features["NumberOfSeats"] = "5";
            plan.Features["DesignerModule"] = "Full";
            // The plan returned by CreatePlan is kept, and the subscriptions below refer to it.
            plan = manager.CreatePlan(plan);

            // Same owner and plan, with expiries 30 and 60 days ahead and one day past. Seats sum
            // over the two live ones: 5 + 5 = 10.
            manager.AddOrUpdateSubscription(new SubscriptionRecord { Owner = profile, Plan = plan, ExpiryDate = DateTime.UtcNow.AddDays(30) });
            manager.AddOrUpdateSubscription(new SubscriptionRecord { Owner = profile, Plan = plan, ExpiryDate = DateTime.UtcNow.AddDays(60) });
            manager.AddOrUpdateSubscription(new SubscriptionRecord { Owner = profile, Plan = plan, ExpiryDate = DateTime.UtcNow.AddDays(-1) });

            var features = manager.GetServerFeatures(manager.GetProfileBasedOnAlias("acme-main"), "Acme Ltd");

            // Two live subscriptions add up their seats; the expired one grants nothing.
            Assert.Equal("10", features["NumberOfSeats"]);
            // A non-numeric feature such as "Full" comes through as it is.
            Assert.Equal("Full", features["DesignerModule"]);
            // CompanyName comes from the second argument of GetServerFeatures, not from the plan.
            Assert.Equal("Acme Ltd", features["CompanyName"]);
            Assert.Equal("2", features["MaxUserAccounts"]);
        }
    }
}

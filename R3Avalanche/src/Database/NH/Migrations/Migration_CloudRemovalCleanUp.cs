/*
 * Migration 201608180000 drops a fixed list of tables, processing the names one at a time through
 * a queue. A name is dropped only if the table exists and has not already been queued for
 * deletion. The check for earlier deletions ignores case. A name whose Delete.Table call throws
 * goes back to the tail of the queue and is tried again after the others, and the loop ends once
 * the queue is empty.
 */
using System.Collections.Generic;
using System.Linq;
using FluentMigrator;
using R3.Avalanche.Database.NH.Utils;

namespace R3.Avalanche.Database.NH.Migrations
{
    [Migration(201608180000)]
    public class Migration_CloudRemovalCleanUp : DatabaseMigration
    {
        public override void Up()
        {
            AppMigrationSettings.Announcer.Say("Applying database update");

            // Some names appear in more than one casing, for example "SubscriptionRecord" and
            // "subscriptionrecord". The queue keeps them in this listed order.
            var cloudRemovalIds = new Queue<string>(new[]
            {
                "SubscriptionRecord",
                "AtomicActionLicensorData",
                "CloudManagementInfo",
                "_avcloud____internaldb___internalnhdbmetadatamap",
                "_avcloud_atomicactionlicensordata",
                "_avcloud_cloudcapabilityconfiguration_resourceconsumptionperact",
                "_avcloud_cloudcentraldata",
                "_avcloud_cloudeventlog",
                "_avcloud_cloudservicedata_custominformation",
                "_avcloud_cloudnodeprovision_setupparameter",
                "_avcloud_capabilityresourcereservation_setupparameters",
                "_avcloud_cloudnodeinformation_custominformation",
                "_avcloud_cloudmanagementinfo_custominformation",
                "_avcloud_cloudservicedata_servicedescription",
                "_avcloud_capabilityresourcereservation",
                "_avcloud_cloudmanagementinfo",
                "_avcloud_log4net_logging",
                "_avcloud_serveragentinfo_custominformation",
                "_avcloud_subscriptionrecord",
                "_avcloud_utilisationlog_nodeinformations",
                "_avcloud_utilisationlog",
                "_avcloud_productplan_features",
                "_avcloud_profiledbconfig",
                "_avcloud_cloudcapabilityconfiguration_globalservicepreferences",
                "_avcloud_instancemanagerconfiguration_customparameters",
                "productplan_features",
                "_avcloud_productplan",
                "cloudmanagementinfo_custominformation",
                "_avcloud_cloudservicedata_usedby",
                "atomicactionlicensordata",
                "cloudnodeinformation_custominformation",
                "cloudmanagementinfo",
                "cloudservicedata_custominformation",
                "cloudcapabilityconfiguration_resourceconsumptionperactivity",
                "cloudservicedata_servicedescription",
                "cloudservicedata_usedby",
                "cloudcentraldata",
                "instancemanagerconfiguration_customparameters",
                "serveragentinfo_custominformation",
                "cloudcapabilityconfiguration_globalservicepreferences",
                "utilisationlog_nodeinformations",
                "cloudeventlog",
                "subscriptionrecord",
                "productplan",
                "capabilityresourcereservation_setupparameters",
                "cloudnodeprovision_setupparameter",
                "capabilityresourcereservation",
                "utilisationlog",
                "_avcloud_instancemanagerconfiguration",
                "_avcloud_cloudcapabilityconfiguration",
                "_avcloud_cloudnodeprovision",
                "_avcloud_serveragentprovision",
                "_avcloud_cloudservicedata",
                "_avcloud_cloudnodeinformation",
                "_avcloud_cloudresourceunit",
                "_avcloud_cloudservicestatus",
                "_avcloud_serveragentinfo",
                "instancemanagerconfiguration",
                "cloudcapabilityconfiguration",
                "cloudnodeprovision",
                "serveragentprovision",
                "cloudservicedata",
                "cloudnodeinformation",
                "cloudresourceunit",
                "cloudservicestatus",
                "serveragentinfo"
            }.ToList());

            // OrdinalIgnoreCase makes "CloudManagementInfo" and "cloudmanagementinfo" count as one
            // name, so once either is queued the other is skipped.
            var queuedForDeletion = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            while (cloudRemovalIds.Any())
            {
                // Dequeuing from the head and re-enqueuing at the tail lets every other pending
                // name be tried before a failed one comes round again.
                var candidate = cloudRemovalIds.Dequeue();
                // Names listed twice or in different casing are skipped once a delete has been
                // queued, since the existence check does not see deletes that are only queued.
                if (!queuedForDeletion.Contains(candidate) && Schema.Table(candidate).Exists())
                {
                    try
                    {
                        Delete.Table(candidate);
                        // A name is recorded only after Delete.Table returns normally, so a name
                        // that threw stays unrecorded and can be retried.
                        queuedForDeletion.Add(candidate);
                    }
                    catch (System.Exception)
                    {
                        // A failed name is re-enqueued. For example, if "cloudmanagementinfo"
                        // throws, it is tried again after "serveragentinfo" and everything still
                        // queued.
                        cloudRemovalIds.Enqueue(candidate);
                    }
                }
            }
        }

        public override void Down()
        {
        }
    }
}

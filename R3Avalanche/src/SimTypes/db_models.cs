/*
 * Defines the NHibernate entity classes for scenarios and their snapshots, stored files, content
 * usage, users, groups and assignments, competencies, sessions, permissions, storage versions,
 * company settings and history items. Every mapped property is virtual, which NHibernate needs for
 * lazy-loading proxies. Related rows are held as entity references, such as a session's scenario
 * and snapshot or a history item's session. Several classes override equality over chosen columns
 * with a 397-multiply-and-XOR hash; the rest keep reference equality. CreateScenarioSnapshot is
 * the one piece of logic beyond equality.
 */
using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.SimTypes
{
    /// <summary>
    /// This is implemented purely to support the nhibernate mappings, and is not actually used for anything else.
    /// </summary>
    public class db_scenario
    {
        //These first two fields govern the equality checks etc.
        public virtual int scenarioid { get; set; }
        public virtual int vernumber { get; set; }

        public virtual bool active { get; set; }
        public virtual string category { get; set; }
        public virtual string frameworkid { get; set; }
        public virtual double created { get; set; }
        public virtual string creator { get; set; }
        public virtual string description { get; set; }
        public virtual string exerciseaim { get; set; }
        public virtual string exerciseobjectives { get; set; }
        public virtual string exercisescope { get; set; }
        public virtual string features { get; set; }
        public virtual bool groupmode { get; set; }
        public virtual string hiddendesc { get; set; }
        /// <summary>
        /// Raw image bytes; the snapshot has no matching column, so this is not copied into
        /// snapshots.
        /// </summary>
        public virtual byte[] imagedata { get; set; }
        public virtual bool locked { get; set; }
        public virtual string name { get; set; }
        public virtual string playersettings { get; set; }
        public virtual short scenariotype { get; set; }
        public virtual bool sharingenabled { get; set; }
        public virtual double starttime { get; set; }
        public virtual string startupscript { get; set; }
        public virtual double verdate { get; set; }
        public virtual string versynopsis { get; set; }
        public virtual int latestversion { get; set; }
        public virtual double duration { get; set; }
        public virtual double lastmodifiedtime { get; set; }
        public virtual ScenarioSourceType source { get; set; }
        public virtual Guid scenariouniqueid { get; set; }
        public virtual Guid versionuniqueid { get; set; }
        public virtual string customdata { get; set; }
        [Obsolete("This field is no longer used")]
        public virtual string contentsyncinfo { get; set; }

        /// <summary>
        /// Typed equality on the two key columns only; every other column is ignored, so two rows
        /// for the same scenario version with different names compare equal.
        /// </summary>
        public virtual bool Equals(db_scenario obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.scenarioid == scenarioid && obj.vernumber == vernumber;
        }

        #region Equality/ GetHashCode
        /// <summary>
        /// NB: this version is not canonical as you can't anonymously create a db_scenario with given scenarioids
        /// and just expect it to work with equality. This method is therefore inherently useless; and exists purely
        /// because you get a warning to implement it if you override GetHashCode.
        /// Really you want to use the standard way to get scenario rows, and then use the result returned as that
        /// is what is used in things like the session construction and so on.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact runtime-type test: an instance of any subclass of db_scenario never compares
            // equal here, even with matching keys.
            if (obj.GetType() != typeof(db_scenario)) return false;
            return Equals((db_scenario)obj);
        }

        public override int GetHashCode()
        {
            unchecked {
                // Example: scenarioid 2 and vernumber 5 give 2 * 397 = 794, and 794 XOR 5 = 799.
                // unchecked lets a large scenarioid wrap rather than throw under checked
                // arithmetic.
                return (scenarioid * 397) ^ vernumber;
            }
        }
        #endregion
    }
    
    /// <summary>
    /// A snapshot row: a copy of a scenario version's descriptive columns with its own Guid id, a
    /// reference back to the source scenario, and a creator full name the scenario row lacks.
    /// </summary>
    public class db_scenariosnapshot
    {
        public virtual Guid id { get; set; }
        public virtual db_scenario scenario { get; set; }
        public virtual Guid scenariouniqueid { get; set; }
        public virtual Guid versionuniqueid { get; set; }
        
        public virtual string category { get; set; }
        public virtual string frameworkid { get; set; }
        public virtual double created { get; set; }
        public virtual string creator { get; set; }
        public virtual string creatorfullname { get; set; }
        public virtual string description { get; set; }
        public virtual string exerciseaim { get; set; }
        public virtual string exerciseobjectives { get; set; }
        public virtual string exercisescope { get; set; }
        public virtual string features { get; set; }
        public virtual bool groupmode { get; set; }
        public virtual string hiddendesc { get; set; }
        public virtual string name { get; set; }
        public virtual string playersettings { get; set; }
        public virtual short scenariotype { get; set; }
        public virtual double starttime { get; set; }
        public virtual double verdate { get; set; }
        public virtual string versynopsis { get; set; }
        public virtual double duration { get; set; }
        public virtual string customdata { get; set; }

        /// <summary>
        /// Builds the snapshot field by field; a null scenarioVersion throws when its first field
        /// is read. Each call makes a new id, so two snapshots of one version are separate rows.
        /// creatorfullname is the only value not copied straight across: it is
        /// userLoginToFullNameMethod applied to the creator login, called once. Columns without a
        /// snapshot counterpart, such as active, locked, sharingenabled, imagedata, startupscript,
        /// latestversion, lastmodifiedtime and source, are left behind.
        /// </summary>
        public static db_scenariosnapshot CreateScenarioSnapshot(db_scenario scenarioVersion, Func<string, string> userLoginToFullNameMethod)
        {
            return new db_scenariosnapshot
            {
                id = Guid.NewGuid(),

                scenariouniqueid = scenarioVersion.scenariouniqueid,
                versionuniqueid = scenarioVersion.versionuniqueid,
                scenario = scenarioVersion,

                category = scenarioVersion.category,
                frameworkid = scenarioVersion.frameworkid,
                created = scenarioVersion.created,
                creator = scenarioVersion.creator,
                creatorfullname = userLoginToFullNameMethod(scenarioVersion.creator),
                description = scenarioVersion.description,
                exerciseaim = scenarioVersion.exerciseaim,
                exerciseobjectives = scenarioVersion.exerciseobjectives,
                exercisescope = scenarioVersion.exercisescope,
                features = scenarioVersion.features,
                groupmode = scenarioVersion.groupmode,
                hiddendesc = scenarioVersion.hiddendesc,
                name = scenarioVersion.name,
                playersettings = scenarioVersion.playersettings,
                scenariotype = scenarioVersion.scenariotype,
                starttime = scenarioVersion.starttime,
                verdate = scenarioVersion.verdate,
                versynopsis = scenarioVersion.versynopsis,
                duration = scenarioVersion.duration,
                customdata = scenarioVersion.customdata
            };
        }
    }
    /// <summary>
    /// Columns shared by stored files; db_content and db_submission add no members, so the two
    /// differ only by type.
    /// </summary>
    public abstract class db_file
    {
        public virtual string id { get; set; }
        public virtual string category { get; set; }
        public virtual string description { get; set; }
        public virtual double duration { get; set; }
        public virtual string md5hash { get; set; }
        public virtual double timestamp { get; set; }
        public virtual int type { get; set; }
        public virtual string storefileinfo { get; set; }
        public virtual long datalength { get; set; }
    }
    public class db_content : db_file
    {}
    /// <summary>
    /// Links one content file to one scenario that uses it, under its own Guid uid.
    /// </summary>
    public class db_contentusage
    {
        public virtual Guid uid { get; set; }
        public virtual db_content content { get; set; }
        public virtual db_scenario scenario_user { get; set; }
    }
    public class db_submission : db_file
    {}
    
    /// <summary>
    /// Defines no Equals override, so groups compare by reference, which db_groupassignment's
    /// equality inherits.
    /// </summary>
    public class db_usergroup
    {
        /// <summary>
        /// NHibernate needs a parameterless constructor to build rows; keeping it protected leaves
        /// the two-argument one as the only public way to create a group.
        /// </summary>
        protected db_usergroup() { }

        public virtual string groupid { get; set; }
        public virtual string groupname { get; set; }

        public db_usergroup(string groupid, string groupname)
        {
            this.groupid = groupid;
            this.groupname = groupname;
        }
    }
    public class db_groupassignment
    {
        protected db_groupassignment() { }

        public virtual db_usergroup group { get; set; }
        public virtual string login { get; set; }

        public db_groupassignment(db_usergroup group, string login)
        {
            this.group = group;
            this.login = login;
        }

        /// <summary>
        /// Equal when group and login both match; object.Equals handles nulls, so two assignments
        /// with null group and the same login are equal. group compares by reference, so two
        /// distinct db_usergroup objects with the same groupid do not match.
        /// </summary>
        public virtual bool Equals(db_groupassignment obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return Equals(obj.group, group) && Equals(obj.login, login);
        }

        #region Equality/ GetHashCode
        /// <summary>
        /// This override isn't really meaningful because effectively you can equate by components, but the warning about
        /// GetHashCode suggests it's wise to include.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type check, as in db_scenario.
            if (obj.GetType() != typeof(db_groupassignment)) return false;
            return Equals((db_groupassignment)obj);
        }

        public override int GetHashCode()
        {
            unchecked {
                // Folds the group and login hashes with null counting as 0; the group hash is the
                // default object hash, which agrees with its reference equality.
                return ((group != null ? group.GetHashCode() : 0) * 397) ^ (login != null ? login.GetHashCode() : 0);
            }
        }
        #endregion
    }
    /// <summary>
    /// Plain user row with no equality override, so instances compare by reference.
    /// </summary>
    public class db_user
    {
        public db_user() { }

        public virtual string login { get; set; }
        public virtual string defaultrole { get; set; }
        public virtual bool deletable { get; set; }
        public virtual string emailaddress { get; set; }
        public virtual string firstname { get; set; }
        public virtual string lastname { get; set; }
        public virtual string notes { get; set; }
        public virtual string password { get; set; }
        public virtual int permissions { get; set; }
        public virtual string phonenumber { get; set; }
        public virtual bool disabled { get; set; }
        public virtual string username { get; set; }
        public virtual ProviderSourceTypes providersourcetype { get; set; }
        public virtual string providersourceid { get; set; }
    }
    public class db_competency
    {
        public db_competency() {}

        public virtual int sessionid { get; set; }
        public virtual db_scenario scenario { get; set; }
        public virtual double date { get; set; }
        public virtual string competencyText { get; set; }
        public virtual string login { get; set; }
        public virtual string role { get; set; }
        public virtual string notes { get; set; }

        /// <summary>
        /// Equal when sessionid and login match; scenario, date, competencyText, role and notes are
        /// ignored, so a hashed set keeps at most one competency per login per session.
        /// </summary>
        public virtual bool Equals(db_competency obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.sessionid == sessionid && Equals(obj.login, login);
        }

        #region Equality/ GetHashCode
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(db_competency)) return false;
            return Equals((db_competency)obj);
        }

        public override int GetHashCode()
        {
            unchecked {
                // Example: sessionid 3 with a null login gives 3 * 397 = 1191, XOR 0 = 1191.
                return (sessionid * 397) ^ (login != null ? login.GetHashCode() : 0);
            }
        }
        #endregion
    }
    /// <summary>
    /// Session row holding both its scenario and a scenario snapshot; no equality override, so it
    /// compares by reference.
    /// </summary>
    public class db_session
    {
        public db_session() { }

        public virtual int id { get; set; }
        public virtual db_scenario scenario { get; set; }
        public virtual db_scenariosnapshot scenariosnapshot { get; set; }
        public virtual bool assessed { get; set; }
        public virtual string caption { get; set; }
        public virtual double created { get; set; }
        public virtual string creator { get; set; }
        public virtual string description { get; set; }
        public virtual double duration { get; set; }
        public virtual bool groupsession { get; set; }
        public virtual double modified { get; set; }
        public virtual string peopleinvolved { get; set; }
        public virtual string roleassignments { get; set; }
        public virtual int state { get; set; }
        public virtual int scenariotype { get; set; }
        public virtual bool trashed { get; set; }
        public virtual string assessinglockdata { get; set; }
        public virtual string debriefinglockdata { get; set; }
    }
    /// <summary>
    /// Permission row for a scenario and a group or login; equality covers all six columns, so rows
    /// that differ only in one permission level are unequal.
    /// </summary>
    public class db_scenariopermission
    {
        public db_scenariopermission() { }

        public virtual int scenarioid { get; set; }
        public virtual string groupid { get; set; }
        public virtual string login { get; set; }
        public virtual int playpermission { get; set; }
        public virtual int editpermission { get; set; }
        public virtual int reviewpermission { get; set; }

        public db_scenariopermission(int scenarioid, string groupid, string login, int playpermission,
                                     int editpermission, int reviewpermission)
        {
            this.scenarioid = scenarioid;
            this.groupid = groupid;
            this.login = login;
            this.playpermission = playpermission;
            this.editpermission = editpermission;
            this.reviewpermission = reviewpermission;
        }

        #region Equality/ GetHashCode
        /// <summary>
        /// Protected and called only from Equals(object) after its null and type checks, so other
        /// is never null when it runs.
        /// </summary>
        protected bool Equals(db_scenariopermission other)
        {
            return scenarioid == other.scenarioid && string.Equals(groupid, other.groupid) && string.Equals(login, other.login) && playpermission == other.playpermission && editpermission == other.editpermission && reviewpermission == other.reviewpermission;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Compares GetType on both sides, so unlike the classes above, two instances of the
            // same subclass can be equal.
            if (obj.GetType() != GetType()) return false;
            return Equals((db_scenariopermission)obj);
        }

        public override int GetHashCode()
        {
            unchecked {
                // Each step multiplies the running hash by 397 and XORs in the next column, with
                // null strings counting as 0; unchecked lets the product wrap. Example: scenarioid
                // 1 with null groupid gives 397, then a null login gives 397 * 397 = 157609.
                int hashCode = scenarioid;
                hashCode = (hashCode * 397) ^ (groupid != null ? groupid.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (login != null ? login.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ playpermission;
                hashCode = (hashCode * 397) ^ editpermission;
                hashCode = (hashCode * 397) ^ reviewpermission;
                return hashCode;
            }
        }
        #endregion
    }
    /// <summary>
    /// Storage version row holding a number and a date, with no equality override.
    /// </summary>
    public class db_storageversion
    {
        public db_storageversion() { }

        public virtual int storageversionnumber {get; set;}

        public virtual double versiondate { get; set; }
    }
    public class db_companyconfig
    {
        public db_companyconfig() {}

        public virtual string competencyoptions { get; set; }
        public virtual string markinglabelpresets { get; set; }

        /// <summary>
        /// Equal when both text columns match by content, nulls included, since object.Equals
        /// defers to string's value equality.
        /// </summary>
        public virtual bool Equals(db_companyconfig obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return Equals(obj.competencyoptions, competencyoptions) && Equals(obj.markinglabelpresets, markinglabelpresets);
        }

        #region Equality/ GetHashCode
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(db_companyconfig)) return false;
            return Equals((db_companyconfig)obj);
        }

        public override int GetHashCode()
        {
            unchecked {
                // Same two-column hash pattern as db_groupassignment, over the two strings.
                return ((competencyoptions != null ? competencyoptions.GetHashCode() : 0) * 397) ^ (markinglabelpresets != null ? markinglabelpresets.GetHashCode() : 0);
            }
        }
        #endregion
    }
    /// <summary>
    /// History item row tied to a session; guid is stored as a string while usersubmissionid is a
    /// Guid, and instances compare by reference.
    /// </summary>
    public class db_historyitem
    {
        public db_historyitem() { }
        public virtual string guid { get; set; }
        public virtual db_session session { get; set; }
        public virtual string data { get; set; }
        public virtual int itemtype { get; set; }
        public virtual Guid usersubmissionid { get; set; }
    }
}

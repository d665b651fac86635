/*
 * Maps db_submission onto the submission table with one column per property. The id is supplied by
 * the caller, and the hash column is indexed.
 */
namespace R3.Avalanche.Database.NH
{
    using System;
    using NHibernate;
    using NHibernate.Mapping.ByCode;
    using NHibernate.Mapping.ByCode.Conformist;
    using R3.Avalanche.SimTypes;
    using R3.Avalanche.Types;

    public class db_submissionMap : ClassMapping<db_submission>
    {
        public db_submissionMap()
        {
            Table("submission");
            // With the Assigned generator NHibernate never creates this id, so the calling code
            // must set it before saving.
            Id(x => x.id, map => { map.Generator(Generators.Assigned); map.Column("id"); });
            Property(x => x.category, map => { map.Column("category"); });
            Property(x => x.description, map => { map.Column("description"); });
            Property(x => x.duration, map => { map.Column("duration"); });
            // The hash column is indexed so that rows can be looked up by their hash value, and it
            // is limited to 450 characters in the generated schema.
            Property(x => x.md5hash, map => { map.Column("md5hash"); map.Index("db_submission_idx__md5hash");  map.Length(450); });
            Property(x => x.timestamp, map => { map.Column("timestamp"); });
            Property(x => x.type, map => { map.Column("type"); });
            Property(x => x.storefileinfo, map => { map.Column("storefileinfo"); });
            Property(x => x.datalength, map => { map.Column("datalength"); });
        }
    }
}

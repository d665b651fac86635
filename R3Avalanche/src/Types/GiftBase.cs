/*
 * Abstract base for gift data that holds the sender, the receiver, a real-person flag and a
 * session time, along with the serialization and equality logic for those four values. Subclasses
 * supply Clone and the display, details and synopsis texts. GetObjectData writes each field under
 * a "GiftBase_" key through the versioning serializer, storing the session time as total seconds.
 * The deserializing constructor reads the same keys back, and OnDeserialization then passes to and
 * from through EnsureNonNullString. Equals and GetHashCode both cover all four fields.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
   [Serializable]
   public abstract class GiftBase : IGiftData, ICloneable, ISerializable, IDeserializationCallback
   {
       public abstract string DisplayLine { get; }

       public abstract string DetailsText { get; }

       protected string to;

       public string To 
       {
           get { return to; }
           set { to = value; }
       }
       
       protected string from;

       public string From 
       {
           get { return from; }
           set { from = value; }
       }
       
       protected bool fromRealPerson;

       public bool FromRealPerson 
       {
           get { return fromRealPerson; }
           set { fromRealPerson = value; }
       }

        /// <summary>
        /// The public constructor does not set this, so it stays TimeSpan.Zero until SessionTime is
        /// assigned or a stream restores it.
        /// </summary>
        protected TimeSpan sessionTime;
        public TimeSpan SessionTime 
       {
           get { return sessionTime; }
           set { sessionTime = value; }
       }
               
       public abstract string Synopsis { get; }

       public abstract string LongSynopsis { get; }

       public abstract string ShortSynopsis { get; }

       public abstract object Clone();


       protected GiftBase()
       {
       }

       public GiftBase(string from, string to, bool fromRealPerson)
       {
           this.from = from;
           this.to = to;
           this.fromRealPerson = fromRealPerson;
       }

       /// <summary>
       /// The keys must match the ones GetObjectData writes. The stored double of seconds goes back
       /// through TimeSpan.FromSeconds, so 90.5 becomes one minute and 30.5 seconds.
       /// </summary>
       protected GiftBase(SerializationInfo original_info, StreamingContext context)
       {
           ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(GiftBase));
           this.to = info.GetString("GiftBase_to");
           this.from = info.GetString("GiftBase_from");
           this.fromRealPerson = info.GetBoolean("GiftBase_fromRealPerson");
           this.sessionTime = TimeSpan.FromSeconds(info.GetDouble("GiftBase_sessionTime"));
       }

       /// <summary>
       /// This is virtual so that a subclass can add its own fields. An override has to call this
       /// method, or the four base values are not written.
       /// </summary>
       public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
       {
           ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(GiftBase));
           info.AddValue("GiftBase_to", to);
           info.AddValue("GiftBase_from", from);
           info.AddValue("GiftBase_fromRealPerson", fromRealPerson);
           info.AddValue("GiftBase_sessionTime", sessionTime.TotalSeconds);
       }

       public virtual void OnDeserialization(object sender)
       {
           Utilities.EnsureNonNullString(ref to);
           Utilities.EnsureNonNullString(ref from);
       }

       /// <summary>
       /// Only the four base fields are compared, so two subclass instances that differ only in
       /// their own data compare equal here. The object overload adds the exact-type check.
       /// </summary>
       public bool Equals(GiftBase obj)
       {
           if (obj == null) return false;
           if (ReferenceEquals(this, obj)) return true;
           return Equals(obj.@to, this.@to) && Equals(obj.@from, this.@from) && obj.fromRealPerson.Equals(this.fromRealPerson) && obj.sessionTime.Equals(this.sessionTime);
       }

       public override bool Equals(object obj)
       {
           if (obj == null) return false;
           if (ReferenceEquals(this, obj)) return true;
           // The runtime types must match exactly, so instances of two different subclasses never
           // compare equal, even when their base fields are the same.
           if (obj.GetType() != GetType()) return false;
           return Equals((GiftBase) obj);
       }

       /// <summary>
       /// Combines the same four fields that Equals compares: each step multiplies by 397 and XORs
       /// in the next hash, and a null string counts as 0. Unchecked lets the multiplication wrap
       /// instead of throwing.
       /// </summary>
       public override int GetHashCode()
       {
           unchecked
           {
               int result = (@to != null ? @to.GetHashCode() : 0);
               result = (result*397) ^ (@from != null ? @from.GetHashCode() : 0);
               result = (result*397) ^ fromRealPerson.GetHashCode();
               result = (result*397) ^ sessionTime.GetHashCode();
               return result;
           }
       }
   }
}

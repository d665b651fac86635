using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Container object for task track evaluation tasks designed to assess the performance of individual persons or roles. This class ensures that all
	/// task trees built up from these container classes have the same underlying structure, irrespective of group size or number of roles.
	///
	/// Non-identifying
	/// </summary>
	[Serializable]
	public class EntityAssessmentContainerTask : TaskContainerTask, IDisposable, ISerializable, IDeserializationCallback
	{
		private AssessableEntity entity;

		/// <summary>
		/// Deserializer
		/// </summary>
		/// <param name="original_info">Serialization data</param>
		/// <param name="context">Serialization context</param>
		protected EntityAssessmentContainerTask(SerializationInfo original_info,StreamingContext context)
			: base(original_info,context)
		{
			ISerializationInfo info=Versioning.GetDeserializer(original_info,context,typeof(EntityAssessmentContainerTask));
			// This key is part of saved archives. The entity struct is stored by value.
			entity=(AssessableEntity)info.GetValue("EntityAssessmentContainerTask_entity",typeof(AssessableEntity));
		}


		/// <summary>
		/// Serializer
		/// </summary>
		/// <param name="original_info">Serialization data</param>
		/// <param name="context">Serialization context</param>
		public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			base.GetObjectData(original_info,context);
			ISerializationInfo info=Versioning.GetSerializer(original_info,context,typeof(EntityAssessmentContainerTask));
			info.AddValue("EntityAssessmentContainerTask_entity",entity);
		}
		/// <summary>
		/// The implicit base default constructor gives an empty heading and an empty child list,
		/// and marks the container completed.
		/// </summary>
		public EntityAssessmentContainerTask(AssessableEntity entity)
		{
			this.entity=entity;
		}

        /// <summary>
        /// The base copy constructor clones the children and keeps the guid. The entity is a
        /// struct, so Clone yields an equal value.
        /// </summary>
        public EntityAssessmentContainerTask(EntityAssessmentContainerTask reference)
            : base(reference)
        {
            this.entity = reference.entity.Clone();
        }


        /// <summary>
		/// The entity whose performance is being reviewed by this container
		/// </summary>
		public AssessableEntity Entity
		{
			get{return entity;}
			set{entity=value;}
		}

		/// <summary>
		/// Entity container objects need extra processing to ensure their icon accurately reflects the state of its tasks
		/// </summary>
		public override string IconNickname
		{
			get { return TaskIconNicknames.Heading; }
		}

		/// <summary>
		/// Retrieves the title/heading to show to the user in the UI
		/// </summary>
		/// <param name="userDetailsLookup">Source of user details for named person being reviewed (used only if task is a container of other tasks and might return
		/// a header like 'Alpha 6's performance as Bradley Driver' which requires their name and entity. </param>
		/// <returns>The title/heading to show to the user in the UI</returns>
		public override string GetHeading(IUserDetailsSource userDetailsLookup)
		{
			// Compared with the overloaded ==, which ignores login and role for the group type.
			if (entity==AssessableEntity.ENTIRE_GROUP)
			{
				return "Assess the entire group's performance as a team";
			}
			else
			{
				// The lookup must not be null for person or role entities; only the group heading
				// avoids it. Entities without a login still reach the lookup, with an empty
				// string.
				UserDetails user=userDetailsLookup.GetUserDetails(entity.Login);
				if (user==null)
				{
					return string.Format("Review {0}'s performance as {1}",entity.Login,entity.Role);
				}
				// For example, first name F, last name L and role R give "Review F L's performance
				// as R".
				return string.Format("Review {0} {1}'s performance as {2}",user.FirstName,user.LastName,entity.Role);
			}
		}
		public override IAssessmentTask Clone()
		{
			return new EntityAssessmentContainerTask(this);
		}
	}
}

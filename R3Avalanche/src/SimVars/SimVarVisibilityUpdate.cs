using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.SimVars
{
	/// <summary>
	/// A SimVarVisibilityUpdate is a simulation script commands that
	/// changes the visibility of a variable or variables. Typically used
	/// to make set initial variable visiting, before any manipulations evaluate.
	/// </summary>
	[Serializable]
	public class SimVarVisibilityUpdate : SimEffectBase, ISimVarVisibilityUpdate
	{
		/// <summary>
		/// Null when built with the parameterless constructor. In that case Execute does nothing.
		/// </summary>
		private string varName;
		private bool visible;

		public SimVarVisibilityUpdate() { }

		public SimVarVisibilityUpdate(string varName, bool visible)
		{
			this.varName = varName;
			this.visible = visible;
		}


		public object GetKeyForDisplay()
		{
			return typeof(SimVarVisibilityUpdate);
		}

		/// <summary>
		/// Field keys must match GetObjectData exactly. Base fields are read first.
		/// </summary>
		protected SimVarVisibilityUpdate(SerializationInfo original_info, StreamingContext context)
			: base(original_info, context)
		{
			var info = Versioning.GetDeserializer(original_info, context, typeof(SimVarVisibilityUpdate));

			varName = info.GetString("SimVarVisibilityUpdate_varName");
			visible = info.GetBoolean("SimVarVisibilityUpdate_visible");
		}

		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			base.GetObjectData(original_info, context);
			var info = Versioning.GetSerializer(original_info, context, typeof(SimVarVisibilityUpdate));

			info.AddValue("SimVarVisibilityUpdate_varName", varName);
			info.AddValue("SimVarVisibilityUpdate_visible", visible);
		}

		public string VarName
		{
			get { return varName; }
			set { varName = value; }
		}

		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}

		#region ISimScriptServerEffect Members

		/// <summary>
		/// Execute this change locally for the arena in which it resides
		/// </summary>
		/// <param name="scriptableArena">The arena that will evaluate this change</param>
		/// <param name="failureMessage">If the change is not valid for the arena and variable, this parameter will be set to the error message</param>
		public void Execute(TrackReference relatedTrack, string[] relatedUsers, ISimulationScriptableArena scriptableArena, ref String failureMessage)
		{
			// With no variable name, it returns without applying anything and without setting
			// failureMessage.
			if (varName != null)
			{
				scriptableArena.SimArena.UpdateSimVarVisibility(varName, visible, relatedTrack, relatedUsers);
			}
		}

		#endregion

		public override string ToString()
		{
			return String.Format("Update visibility of variable '{0}' to {1}", varName, visible);
		}

		/// <summary>
		/// Equal only if base, variable name and visibility all match.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!base.Equals(obj))
				return false;

			var c = obj as SimVarVisibilityUpdate;

			if (c == null)
				return false;

			if (varName != c.varName)
				return false;
			if (visible != c.visible)
				return false;

			return true;
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.SimVars
{
    /// <summary>
    /// Manages simvars as objects.
    /// </summary>
    /// <history>
    /// 15-Aug-2007 Created
    /// 12-Jan-2011 Changed IVariableManager to ISimVariableManager
    /// </history>
    [Serializable]
    public class VariableManager : MarshalByRefObjectPersistent, ISimVariableManager, ISimVariableManagement, ISerializable
    {
        /// <summary>
        /// Keyed by fully qualified variable name. Declaring an existing name again replaces the
        /// stored variable.
        /// </summary>
        private Dictionary<string, ISimVar> variables;
        /// <summary>
        /// Keyed by variable name, with location or zone titles as values. A variable can have no
        /// entry here, and an entry can hold a null list when set through
        /// SetVariableLocationVisibility.
        /// </summary>
        private Dictionary<string, List<string>> visibleLocations;

        public event VariableManagerEventHandler VariableEvents;

        #region Construction

        public VariableManager()
        {
            variables = new Dictionary<string, ISimVar>();
            visibleLocations = new Dictionary<string, List<string>>();
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Constructor to support serialisation (for cloning).  
        /// </summary>
        /// <param name="context"></param>
        /// <param name="original_info"></param>
        protected VariableManager(SerializationInfo original_info, StreamingContext context)
        {
            // The key strings read here must stay identical to those written in GetObjectData, or
            // a cloned or restored manager cannot find its data.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(VariableManager));

            variables = (Dictionary<string, ISimVar>)info.GetValue("VariableManager_variables", typeof(Dictionary<string, ISimVar>));
            visibleLocations = (Dictionary<string, List<string>>)info.GetValue("VariableManager_visibleLocations", typeof(Dictionary<string, List<string>>));
        }

        /// <summary>
        /// For Serialization
        /// </summary>
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(VariableManager));

            info.AddValue("VariableManager_variables", variables);
            info.AddValue("VariableManager_visibleLocations", visibleLocations);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Fire a VariableManagerEvent.  Don't allow null pointer if there are no event handlers attached.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="variableNames"></param>
        private void fireVariableManagerEvent(VariableManagerEventType type, string[] variableNames)
        {
            if (VariableEvents != null)
            {
                VariableEvents(this, new VariableManagerEventArgs(type, variableNames));
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Get the names of all the SimVars defined.
        /// </summary>
        /// <returns>An array of string FullyQualifiedNames</returns>
        public string[] GetVarNames()
        {
            // Names come out in dictionary enumeration order, which callers should not rely on.
            string[] names = new string[variables.Count];
            int i = 0;
            foreach (string name in variables.Keys)
            {
                names[i++] = name;
            }
            return names;
        }

        /// <summary>
        /// Get the SimVars.
        /// </summary>
        /// <returns>List of ISimVar objects</returns>
        public ISimVar[] GetSimVars()
        {
            ISimVar[] result = new ISimVar[variables.Count];
            int i = 0;
            foreach (ISimVar simVar in variables.Values)
            {
                result[i++] = simVar;
            }
            return result;
        }

        /// <summary>
        /// Get all the names of variables with their associated values
        /// </summary>
        /// <returns>A hashtable with (string) varname as key and (object) value</returns>
        public Dictionary<string, object> GetSimVarStates()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (string varName in variables.Keys)
            {
                ISimVar simVar = variables[varName];
                result[varName] = simVar.CurrentValue;
            }
            return result;
        }

        /// <summary>
        /// Checks whether changes are valid i.e. a SimVarException will be thrown if any of the changes are 
        /// invalid (including if they would exceed the range of the variable)
        /// </summary>
        /// <param name="changes"></param>
        public void AssertChangesValid(IList<ISimVarChange> changes)
        {
            bool ok = true;
            string strErrs = "";

            // Every change is checked so that one exception can report all the failures together.
            // An unknown VarName makes the lookup throw KeyNotFoundException, which is not caught
            // here and ends the check at once.
            foreach (ISimVarChange change in changes)
            {
                try
                {
                    GetSimVar(change.VarName).AssertChangeValid(change);
                }
                catch (SimVarException e)
                {
                    strErrs += string.Format("{0}\n", e.Message);
                    ok = false;
                }
            }

            if (!ok)
            {
                throw new SimVarException("One or more changes are invalid: " + strErrs);
            }
        }

        /// <summary>
        /// Applies the specified array of SimVarChanges so that they become current i.e. so that VarDefault becomes
        /// the changed value.  If any changes weren't able to be applied, we throw an execption.  Doesn't check
        /// whether the change is valid e.g. Boolean, but not two decimal places.  That should be done at XML generating time
        /// (if the system expects to generate changes in XML).
        /// </summary>
        /// <param name="changes"></param>
        public void ApplyChanges(IList<ISimVarChange> changes)
        {
            // A null batch does nothing and fires no event.
            if (changes == null)
            {
                return;
            }

            string strErrs = "";
            bool ok = true;

            // Only names whose change succeeded go into the event.
            List<string> applied = new List<string>();
            
            foreach (ISimVarChange change in changes)
            {
                // The lookup sits outside the try, so an unknown name stops the batch with
                // KeyNotFoundException. Changes earlier in the batch stay applied and no event
                // fires.
                ISimVar var = GetSimVar(change.VarName);
                try
                {
                    var.ApplyChange(change);
                    applied.Add(change.VarName);
                }
                catch (SimVarException e)
                {
                    strErrs += string.Format("{0}\n", e.Message);
                    ok = false;
                }
            }

            // Successful changes are not rolled back when another change fails. Because the throw
            // comes first, listeners get no VariablesChanged event for the changes that did
            // succeed.
            if (!ok)
            {
                throw new SimVarException("Some variable changes could not be applied. Details:\n" + strErrs);
            }

            // fire the VariablesChanged event
            fireVariableManagerEvent(VariableManagerEventType.VariablesChanged, applied.ToArray());
        }

        /// <summary>
        /// Check whether a change would be allowable without actually applying it.
        /// </summary>
        /// <param name="change"></param>
        /// <param name="reason"></param>
        public void AssertChangeValid(ISimVarChange change, ref string reason)
        {
            GetSimVar(change.VarName).AssertChangeValid(change);
        }

        /// <summary>
        /// Applies a change
        /// </summary>
        /// <param name="change"></param>
        public void ApplyChange(ISimVarChange change)
        {
            // If the variable rejects the change, the exception propagates and no event fires.
            GetSimVar(change.VarName).ApplyChange(change);

            // fire the VariablesChanged event
            fireVariableManagerEvent(VariableManagerEventType.VariablesChanged, new string[] { change.VarName });
        }

        /// <summary>
        /// Get a SimVar by its fully qualified name
        /// </summary>
        /// <param name="varName"></param>
        /// <returns>The SimVar</returns>
        public ISimVar GetSimVar(string varName)
        {
            // An unknown name throws KeyNotFoundException. Call DoesSimVarExist first when the
            // name may be absent.
            return variables[varName];
        }

        /// <summary>
        /// Checks whether a SimVar exists.
        /// </summary>
        /// <param name="varName"></param>
        /// <returns></returns>
        public bool DoesSimVarExist(string varName)
        {
            return variables.ContainsKey(varName);
        }

        /// <summary>
        /// Declares a new SimVar, created from the given declaration.
        /// </summary>
        /// <param name="declaration"></param>
        public void DeclareSimVariable(SimVarSummary declaration)
        {
            ISimVar var = SimVarFactory.CreateSimVar(declaration);
            // A redeclared name keeps its earlier visibility entry when the new declaration has
            // null VisibleLocations.
            variables[var.VarName] = var;

            if (declaration.VisibleLocations != null)
            {
                // This copies the declaration's list, so later edits to the declaration do not
                // change visibility.
                visibleLocations[var.VarName] = new List<string>(declaration.VisibleLocations);
            }

            // fire the VariablesAdded event
            fireVariableManagerEvent(VariableManagerEventType.VariablesAdded, new string[] { var.VarName });
        }

        /// <summary>
        /// Checks whether a SimVar is declared as visible in the given location (or at least if it was made visible 
        /// through SetSimVarLocation()).  Remember that variables aren't visible until a track which references them
        /// becomes connected to the network.
        /// </summary>
        /// <param name="varName"></param>
        /// <param name="locationName"></param>
        /// <returns></returns>
        public bool IsVariableVisibleInLocation(string varName, string locationName)
        {
            if (visibleLocations.ContainsKey(varName))
            {
                List<string> varsVisible = visibleLocations[varName];
                return varsVisible != null && varsVisible.Contains(locationName);
            }
            return false;
        }

        /// <summary>
        /// Gets the names of all the visible variables in the specified location.
        /// </summary>
        /// <param name="locationName"></param>
        /// <returns></returns>
        public string[] GetVariablesVisibleInLocation(string locationName)
        {
            List<string> result = new List<string>();
            // Only variables that have a visibility entry can match, so a declared variable with
            // none is never returned.
            foreach (string varName in visibleLocations.Keys)
            {
                if (IsVariableVisibleInLocation(varName, locationName))
                {
                    result.Add(varName);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Sets whether a SimVar is visible in a given track zone, and referenced by the given users. 
        /// Raises a VariablesChanged event.
        /// </summary>
        /// <param name="varName"></param>
        /// <param name="visible"></param>
        /// <param name="relatedTrack"></param>
        /// <param name="relatedUsers"></param>
        public void UpdateSimVarVisibility(string varName, bool visible, TrackReference relatedTrack, string[] relatedUsers)
        {
            if (!visible)
            {
                // relatedTrack must not be null. List.Remove drops only the first matching zone
                // title, and the event fires only when something was removed.
                if (visibleLocations.ContainsKey(varName) && visibleLocations[varName] != null && visibleLocations[varName].Contains(relatedTrack.ZoneTitle))
                {
                    visibleLocations[varName].Remove(relatedTrack.ZoneTitle);
                    fireVariableManagerEvent(VariableManagerEventType.VariablesChanged, new string[] { varName });
                }
            }
            else
            {
                if (!visibleLocations.ContainsKey(varName) || visibleLocations[varName] == null)
                {
                    visibleLocations[varName] = new List<string>();
                }
                // The title is added even when it is already present. A zone added twice needs two
                // invisible updates before IsVariableVisibleInLocation returns false. The event
                // fires on every visible update.
                visibleLocations[varName].Add(relatedTrack.ZoneTitle);
                // fire the VariablesChanged event
                fireVariableManagerEvent(VariableManagerEventType.VariablesChanged, new string[] { varName });
            }
        }

        public void SetVariableLocationVisibility(string varName, List<string> locationNames)
        {
            // The caller's list is stored as is, not copied. Later edits the caller makes to it
            // change visibility without raising any event.
            visibleLocations[varName] = locationNames;
            // fire the VariablesChanged event
            fireVariableManagerEvent(VariableManagerEventType.VariablesChanged, new string[] { varName });
        }

        /// <summary>
        /// Returns a copy of this VariableManager.  Note that all objects are copied by value, 
        /// not by reference, so new objects which don't amount to much more than state objects will be created.
        /// </summary>
        /// <returns></returns>
        public VariableManager Clone()
        {
            VariableManager result = new VariableManager();

            // This replaces the dictionary the constructor made. Handlers attached to
            // VariableEvents are not carried over to the copy.
            result.variables = new Dictionary<string, ISimVar>();
            foreach (KeyValuePair<string, ISimVar> k in variables)
            {
                // Each variable is copied through its own Clone, so changes applied to the copy do
                // not reach this manager's variables.
                result.variables[k.Key] = k.Value.Clone();
            }

            // The dictionary and its lists are new, so visibility edits on either manager do not
            // show in the other. A null list stays null.
            result.visibleLocations = new Dictionary<string, List<string>>();
            foreach (KeyValuePair<string, List<string>> k in visibleLocations)
            {
                result.visibleLocations[k.Key] = k.Value == null ? null : new List<string>(k.Value);
            }

            return result;
        }

        #endregion
    }
}

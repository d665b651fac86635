namespace R3.Avalanche.Types
{
    /// <summary>
    /// Serializable and numbered by position from Person = 0; adding a zone anywhere but the end
    /// renumbers every later zone.
    /// </summary>
    [System.Serializable]
    public enum ScenarioEventZone : int
    {
        /// <summary>
        /// Person zone. Contains events intended for an individual Avalanche user.
        /// </summary>
        Person,

        /// <summary>
        /// Role zone. Contains events intended for an Avalanche simulation role, that is, scenario character.
        /// </summary>
        Role,

        /// <summary>
        /// Location zone. Contains events intended for a physical location or facility.
        /// </summary>
        Location,

        /// <summary>
        /// Global zone. Contains events intended to have an effect across an entire simulation and all of its participants.
        /// </summary>
        Global,

        /// <summary>
        /// Control zone. Contains events that govern the simulation engine itself.
        /// </summary>
        Control,

        /// <summary>
        /// Simulation Environment zone. Contains events and status indicators that affect or describe the conditions within a simulated environment.
        /// </summary>
        SimEnvironment,

        /// <summary>
        /// Application States zone. Contains events and status indicators that describe states within the application.
        /// </summary>
        ApplicationStates,

        /// <summary>
        /// Simulation Warnings zone. Contains events and status indicators that describe warnings and errors that occurred during the simulation.
        /// </summary>
        SimulationWarnings,

        /// <summary>
        /// None is last, so its value is 8, not 0; default(ScenarioEventZone) is Person.
        /// </summary>
        None,

        /// <summary>
        /// Criterion Responses Prompting zone. Contains the markings that prompt for responses to the assessment criteria.
        /// </summary>
        CriterionResponsesPrompting
    }
}

/*
 * Event arguments for a time update: a scenario DateTime, a session TimeSpan and a flag saying
 * whether time is stalled, all set once in the constructor and read-only afterwards.
 */
using System;

namespace R3.Avalanche.Types
{
    public class TimeUpdateArgs : EventArgs
    {
        DateTime scenarioTime;
        TimeSpan sessionTime;
        bool timeStalled;

        public TimeUpdateArgs(DateTime scenarioTime, TimeSpan sessionTime, bool timeStalled)
        {
            this.scenarioTime = scenarioTime;
            this.sessionTime = sessionTime;
            this.timeStalled = timeStalled;
        }



        public DateTime ScenarioTime
        {
            get { return scenarioTime; }
        }

        public TimeSpan SessionTime
        {
            get { return sessionTime; }        
        }

        public bool TimeStalled
        {
            get { return timeStalled; }
        }
    }
}

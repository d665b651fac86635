/*
 * String identifiers for areas of the scenario designer, each formed from SDA_ followed by the
 * area name. The members are const, so their values are compiled into the code that uses them, and
 * changing a value means rebuilding those users.
 */
using System;

namespace R3.Avalanche.Client
{
    [Serializable]
    public static class ScenarioDesignerArea
    {
        /// <summary>
        /// None is the string SDA_None rather than null or empty, so "no area" is an ordinary value
        /// that can be compared like the others.
        /// </summary>
        public const string None = "SDA_None";
        public const string Storyboard = "SDA_Storyboard";
        public const string GeneralSettings = "SDA_GeneralSettings";
        public const string Objectives = "SDA_Objectives";
        public const string PlayerSettings = "SDA_PlayerSettings";
        public const string Roles = "SDA_Roles";
        public const string Locations = "SDA_Locations";
        public const string PresentationSites = "SDA_PresentationSites";
        public const string RadioChannels = "SDA_RadioChannels";
        public const string Robots = "SDA_Robots";
        public const string SimVars = "SDA_SimVars";
        public const string ProcedureDocs = "SDA_ProcedureDocs";
        public const string Startups = "SDA_Startups";
        public const string SettingsImportExport = "SDA_SettingsImportExport";
        public const string AssessmentGuide = "SDA_AssessmentGuide";
        public const string WhiteboardImages = "SDA_WhiteboardImages";
    }
}

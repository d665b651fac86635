/*
 * An Autofac module. It registers each module in the assembly holding IActiveSessionWCF that is
 * assignable to IScenarioInjectExtension, then the BuiltInReportFields module.
 */
using Autofac;
using System.Reflection;
using R3.Avalanche.Extensibility;
using R3.Avalanche.Types;
using R3.Avalanche.Client.Reporting.ContentElements;

namespace R3.Avalanche.Client
{
    public class Module_Common_CoreFeatures : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterAssemblyModules<IScenarioInjectExtension>(Assembly.GetAssembly(typeof(IActiveSessionWCF)));
            builder.RegisterModule<BuiltInReportFields>();
        }
    }
}

/*
 * Autofac module that registers the ObjectivesV1 report fields and templates. Each type is
 * registered as all the interfaces it implements. For example, the evaluation results template can
 * be resolved as IDocxContentTemplate and as IReportFieldTemplate, and consumers of a collection
 * of either interface receive it.
 */
using Autofac;
using R3.Avalanche.Extensibility.Reporting;
using R3.Avalanche.Modules.ObjectivesV1.Reports.Hseep2013;

namespace R3.Avalanche.Modules.ObjectivesV1.Reports {
    public class ObjectivesV1ReportFieldsModule : Module {
        protected override void Load(ContainerBuilder builder) {
            builder.RegisterType<Hseep2013ReportField>().AsImplementedInterfaces();
            builder.RegisterType<ObjectivesV1EvaluationResultsDocxContentTemplate>().AsImplementedInterfaces();

            builder.RegisterType<Hseep2013TemplateFieldGroup>().AsImplementedInterfaces();
            builder.RegisterType<Hseep2013ObjectivesRepeaterField>().AsImplementedInterfaces();
            builder.RegisterType<Hseep2013CapabilitiesRepeaterField>().AsImplementedInterfaces();
            builder.RegisterType<Hseep2013StrengthsRepeaterField>().AsImplementedInterfaces();
            builder.RegisterType<Hseep2013ImprovementsRepeaterField>().AsImplementedInterfaces();
            builder.RegisterType<Hseep2013CorrectiveActionsRepeaterField>().AsImplementedInterfaces();
            builder.RegisterType<Hseep2013LessonsLearnedRepeaterField>().AsImplementedInterfaces();
            builder.RegisterType<Hseep2013PointOfContactTemplateField>().AsImplementedInterfaces();

            builder.RegisterType<Hseep2013AnalysisOfCoreCapabilitiesTableTemplateField>().AsImplementedInterfaces();
            builder.RegisterType<Hseep2013ImprovementPlanTableTemplateField>().AsImplementedInterfaces();

            // Registered only as a keyed IFakeReportDataProvider under its class name, so it is
            // resolved by that key and not as a plain service.
            builder.RegisterType<Hseep2013FakeDataGenerator>().Keyed<IFakeReportDataProvider>(
                nameof(Hseep2013FakeDataGenerator));
        }
    }
}

/*
 * Declares a store that reads and replaces the company configuration and can report its
 * availability.
 */
namespace R3.Avalanche.Types
{
    public interface ICompanyConfigStore : IAvailabilityTestable
    {
        CompanyConfig GetCompanyConfig();

        void UpdateCompanyConfig(CompanyConfig companyConfig);
    }
}

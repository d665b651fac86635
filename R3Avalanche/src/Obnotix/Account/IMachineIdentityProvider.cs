/*
 * Contract that supplies this machine's name and identity string and checks a given hash.
 */
namespace Obnotix.Account
{
    public interface IMachineIdentityProvider
    {
        string GetMachineName();

        string GetMachineIdentity();

        void VerifyMachineIdentity(string hashToVerify);
    }
}

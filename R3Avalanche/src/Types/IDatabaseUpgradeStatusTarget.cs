/*
 * Declares the receiver of database upgrade status: a start call with the from and to version
 * nicknames, progress messages, a sub-progress percentage, and the failed, cancelled or succeeded
 * outcomes.
 */
namespace R3.Avalanche.Types
{

    //===================================================================
    // the UI receiver of status info
    //===================================================================
    public interface IDatabaseUpgradeStatusTarget
    {
        void HandleDatabaseUpgradeStarted(string nicknameVersionFrom, string nicknameVersionTo);

        void HandleDatabaseUpgradeProgress(string progressMessage);

        void HandleDatabaseUpgradeSubProgress(float percentage);

        void HandleDatabaseUpgradeFailed(string failureMessage);

        void HandleDatabaseUpgradeCancelled();

        void HandleDatabaseUpgradeSucceeded(string successMessage);


    }
}

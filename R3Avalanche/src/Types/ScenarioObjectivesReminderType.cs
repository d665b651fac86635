/*
 * Whether scenario objectives reminders are sent, and if so by email.
 */
namespace R3.Avalanche.Types
{
    public enum ScenarioObjectivesReminderType
    {
        None,
        Email,
    }
}

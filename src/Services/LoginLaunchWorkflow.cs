/*
 * Launches a login's site, then records and saves the use, rolling back if saving fails.
 */
using BrariZa.Models;

namespace BrariZa.Services;

public static class LoginLaunchWorkflow
{
    public static bool LaunchAndRecordUse(LoginEntry login, Action launch, Func<bool> save)
    {
        launch();
        return LoginPersistence.RecordUse(login, save);
    }
}

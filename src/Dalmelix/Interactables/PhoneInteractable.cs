using Dalmelix.Managers;
using Dalmelix.UI;
using PolymindGames;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// The workshop phone: calling returns the tracked job when that job is returned by call and
    /// its tasks are done.
    /// </summary>
    public class PhoneInteractable : ExtendedInteractable
    {
        public override bool IsInteractionEnabled(ICharacter character)
        {
            return base.IsInteractionEnabled(character) && TryGetCallableJob(out _);
        }

        protected override void OnInteracted(ICharacter character)
        {
            if (TryGetCallableJob(out var data))
                JobReturnUI.RequestPanel(data.Job);
        }

        private static bool TryGetCallableJob(out JobData data)
        {
            data = null;
            if (!GameplayManager.TryGetManager(out IJobsManager jobsManager))
                return false;

            data = jobsManager.GetTrackedJob();
            return data != null && data.IsAccepted && data.Job != null && data.Job.ReturnByCall && data.AreTasksCompleted();
        }
    }
}

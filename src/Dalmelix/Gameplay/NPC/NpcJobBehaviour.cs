using Dalmelix.Managers;
using Dalmelix.UI;
using PolymindGames;

namespace Dalmelix.Gameplay.NPC
{
    /// <summary>
    /// A job's customer: talking to them shows the job offer before it is accepted, and the
    /// return panel once it is.
    /// </summary>
    public class NpcJobBehaviour : NpcInteractableBehaviour
    {
        public override void OnInteract(ICharacter character)
        {
            if (!TryGetJobData(out var data))
                return;

            if (data.IsAccepted)
                JobReturnUI.RequestPanel(data.Job);
            else
                JobInfoUI.Show(data.Job);
        }

        protected override bool HasInteraction() => TryGetJobData(out _);

        private bool TryGetJobData(out JobData data)
        {
            data = null;
            if (Owner == null || !GameplayManager.TryGetManager(out IJobsManager jobsManager))
                return false;

            foreach (var jobData in jobsManager.GetActiveJobs())
            {
                if (jobData.Job != null && jobData.Job.Customer == Owner.NpcData)
                {
                    data = jobData;
                    return true;
                }
            }

            return false;
        }
    }
}

/*
 * Applies a workflow step that asks each GeneralActivity returned by EntityStore.Query to make
 * sure its payments are scheduled.
 */
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using System.Threading.Tasks;

namespace CALRIBEX.LANVARO.Meta.Workflow
{
    public class PaymentScheduler : CALRIBEX.LANVARO.Workflow.IPackage
    {
        /// <summary>
        /// All the work runs synchronously in the loop, and the method then returns an already
        /// completed task, so awaiting it adds no asynchrony.
        /// </summary>
        public Task Apply()
        {
            foreach (GeneralActivity activity in EntityStore.Query<GeneralActivity>())
            {
                activity.EnsurePaymentsScheduled();
            }

            return Task.CompletedTask;
        }
    }
}
